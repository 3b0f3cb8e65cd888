using System.Linq;
using IXVEVO.Displays.DbLayer.ModelClasses;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class MonitorTagService
    {
        private readonly DbLayerContext context;

        public MonitorTagService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Links the tag to the monitor; a link that exists already counts as saved.
        /// </summary>
        public bool Save(MonitorTag monitorTag)
        {
            if (!context.MonitorTags.Any(x => x.Monitor.MonitorId == monitorTag.Monitor.MonitorId && x.Tag.TagId == monitorTag.Tag.TagId))
            {
                context.MonitorTags.Add(monitorTag);
            }

            return context.TrySaveChanges();
        }

        /// <summary>
        /// Deletes the tag's links; true when it had none.
        /// </summary>
        public bool DeleteByTag(long tagId)
        {
            context.MonitorTags.RemoveRange(context.MonitorTags.Where(x => x.Tag.TagId == tagId));
            return context.TrySaveChanges();
        }

        /// <summary>
        /// False when the monitor and the tag are not linked.
        /// </summary>
        public bool DeleteByMonitorAndTag(long monitorId, long tagId)
        {
            var monitorTag = context.MonitorTags.FirstOrDefault(x => x.Monitor.MonitorId == monitorId && x.Tag.TagId == tagId);
            if (monitorTag == null)
            {
                return false;
            }

            context.MonitorTags.Remove(monitorTag);
            return context.TrySaveChanges();
        }
    }
}
