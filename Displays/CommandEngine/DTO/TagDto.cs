/*
 * Carries a tag's stored id and its unique name.
 */
namespace IXVEVO.Displays.CommandEngine.DTO
{
    public class TagDto
    {
        public long TagId { get; set; }
        public string TagUniqueName { get; set; }
    }
}
