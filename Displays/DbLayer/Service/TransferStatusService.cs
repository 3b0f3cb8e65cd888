using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.Enum;

namespace IXVEVO.Displays.DbLayer.Service
{
    public class TransferStatusService
    {
        private readonly DbLayerContext context;

        public TransferStatusService(DbLayerContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Upserts each status by monitor serial number and transfer type.
        /// </summary>
        public bool Save(List<TransferStatus> transferStatuses)
        {
            foreach (var transferStatus in transferStatuses)
            {
                // A status added earlier in this batch is not in the database yet, so the tracked ones are looked at first.
                Expression<Func<TransferStatus, bool>> sameKey = x => x.MonitorSerialNumber == transferStatus.MonitorSerialNumber && x.TransferType == transferStatus.TransferType;
                var storedStatus = context.TransferStatuses.Local.AsQueryable().FirstOrDefault(sameKey) ?? context.TransferStatuses.FirstOrDefault(sameKey);
                if (storedStatus == null)
                {
                    storedStatus = new TransferStatus { MonitorSerialNumber = transferStatus.MonitorSerialNumber, TransferType = transferStatus.TransferType };
                    context.TransferStatuses.Add(storedStatus);
                }

                storedStatus.HostName = transferStatus.HostName;
                storedStatus.AckStatus = transferStatus.AckStatus;
            }

            return context.TrySaveChanges();
        }

        /// <summary>
        /// The statuses of one transfer type, for the given serial numbers or, given null, all.
        /// </summary>
        public List<TransferStatus> GetBySerialNumberAndTransferType(List<string> monitorSerialNumbers, TransferType transferType)
        {
            return context.TransferStatuses.Where(x => x.TransferType == transferType && (monitorSerialNumbers == null || monitorSerialNumbers.Contains(x.MonitorSerialNumber)))
                .OrderBy(x => x.TransferStatusId).ToList();
        }
    }
}
