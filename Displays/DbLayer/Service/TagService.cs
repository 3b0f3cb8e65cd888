/*
 * Manages tags by unique name and reads the tags attached to monitors through the MonitorTags link
 * set. Save adds a tag holding only the name when none has it, and Delete removes by id. List
 * reads are ordered by TagId.
 */
using System.Collections.Generic;
using System.Linq;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class TagService
    {
        private readonly DbLayerContext context;

        public TagService(DbLayerContext context)
        {
            this.context = context;
        }

        public List<Tag> GetAll()
        {
            return context.Tags.OrderBy(x => x.TagId).ToList();
        }

        /// <summary>
        /// The tags linked to any of the monitors, once each.
        /// </summary>
        public List<Tag> GetTagByMonitorSerialNumbers(List<string> monitorSerialNumbers)
        {
            // Serial numbers are matched through each link's monitor. Distinct drops a tag shared
            // by several of the given monitors before ordering, and an empty list yields no tags.
            return context.MonitorTags.Where(x => monitorSerialNumbers.Contains(x.Monitor.SerialNumber))
                .Select(x => x.Tag).Distinct().OrderBy(x => x.TagId).ToList();
        }

        public Tag GetByTagUniqueName(string tagUniqueName)
        {
            return context.Tags.FirstOrDefault(x => x.TagUniqueName == tagUniqueName);
        }

        public bool Delete(long tagId)
        {
            var tag = context.Tags.Find(tagId);
            if (tag == null)
            {
                return false;
            }

            context.Tags.Remove(tag);
            return context.TrySaveChanges();
        }

        /// <summary>
        /// Upserts by unique name.
        /// </summary>
        public bool Save(TagDto tagDto, out Tag savedTag)
        {
            savedTag = GetByTagUniqueName(tagDto.TagUniqueName);
            if (savedTag == null)
            {
                savedTag = new Tag { TagUniqueName = tagDto.TagUniqueName };
                context.Tags.Add(savedTag);
            }

            // An existing tag is returned as stored; none of its fields are changed.
            return context.TrySaveChanges();
        }
    }
}
