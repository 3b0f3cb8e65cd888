namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    /// <summary>
    /// A directory group; GroupUniqueName is its distinguished name.
    /// </summary>
    public class AdGroup
    {
        public long AdGroupId { get; set; }
        public string GroupUniqueName { get; set; }
        public string GroupFriendlyName { get; set; }
        public string GroupDescription { get; set; }
    }
}
