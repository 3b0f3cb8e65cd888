/*
 * Stores a tag under its unique name and converts it to a TagDto with the same id and name.
 */
using IXVEVO.Displays.CommandEngine.DTO;

namespace IXVEVO.Displays.DbLayer.ModelClasses
{
    public class Tag
    {
        public long TagId { get; set; }
        public string TagUniqueName { get; set; }

        public TagDto GetDtoInstance()
        {
            return new TagDto { TagId = TagId, TagUniqueName = TagUniqueName };
        }
    }
}
