/*
 * Drives the agent's handling of web-server packets through the base class. FromWeb hands a packet
 * in, Request and RequestAck send a DataRequest and return the reply, and Result sends a
 * DataResult and returns its ack. Tests then check what was relayed to hosts in Hosts.Sent, what
 * went back to the web in Web.Sent and what Database holds. Tests pick out rows by Unique names or
 * compare counts before and after, so rows left by other tests do not change the outcome.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IXVEVO.Displays.CommandEngine.DTO;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.ParserModel;
using IXVEVO.Displays.DbLayer.ModelClasses;
using IXVEVO.Displays.DbLayer.Service;
using IXVEVO.Displays.Enum;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// What the web server asks of the agent.
    /// </summary>
    public class WebJobTests : AgentTestBase
    {
        /// <summary>
        /// For each relayed command type, two packets sent in one list must reach host-a and host-b
        /// in that order, each under the type it came with.
        /// </summary>
        [Theory]
        [InlineData(CommandType.Command)]
        [InlineData(CommandType.Detection)]
        [InlineData(CommandType.Message)]
        [InlineData(CommandType.VCPCodeAndValues)]
        [InlineData(CommandType.TheftDeterrent)]
        public void RelaysEachPacketToTheHostItNames(CommandType commandType)
        {
            // Builds the packet kind in which each command type carries its host name; Command and
            // Detection both fall to CommandPacket.
            PacketParserEngine For(string host) => commandType switch
            {
                CommandType.Message => new PacketParserEngine { MessagePacket = new MessagePacket { HostName = host } },
                CommandType.VCPCodeAndValues => new PacketParserEngine { VcpCommandPacket = new VcpCommandPacket { HostName = host } },
                CommandType.TheftDeterrent => new PacketParserEngine { TheftDeterrent = new TheftDeterrentPacket { HostName = host } },
                _ => new PacketParserEngine { CommandPacket = new CommandPacket { HostName = host } }
            };

            FromWeb(commandType, new List<PacketParserEngine> { For("host-a"), For("host-b") });

            Assert.Equal(new[] { "host-a", "host-b" }, Hosts.Sent.Select(x => x.Host));
            Assert.All(Hosts.Sent, x => Assert.Equal(commandType, x.Header.CommandType));
            // Payloads are compared serialized, since the relayed object and a freshly built one
            // are different instances.
            Assert.Equal(Payload(For("host-b")), Payload(Hosts.Sent[1].Payload));
        }

        [Fact]
        public void MonitorInfoFiltersByCriteriaAndManufacturer()
        {
            var host = Unique("host");
            // Saved in order: an offline HWP monitor, an HWP monitor in the default mode and an
            // offline DEL one. Index 0 is the offline HWP monitor, which the filtered request must
            // return.
            var offline = SaveMonitors(NewMonitor(host, "HWP", MonitorConnectionMode.Offline), NewMonitor(host, "HWP"), NewMonitor(host, "DEL", MonitorConnectionMode.Offline))[0];

            // With the criteria pair shown, the list may hold only offline monitors whose
            // manufacturer is not DEL.
            var monitors = Request(DataRequestType.MonitorInfo, new Dictionary<string, string> { { "1", "1" } }).Monitors;

            Assert.Contains(monitors, x => x.SerialNumber == offline.SerialNumber && x.HostPc.MachineName == host);
            Assert.All(monitors, x => Assert.True(x.ConnectionMode == MonitorConnectionMode.Offline && x.ManufacturerName != "DEL"));
            // Without criteria all three of the host's monitors come back, DEL included, so the
            // narrowing above comes from the criteria.
            Assert.Equal(3, Request(DataRequestType.MonitorInfo).Monitors.Count(x => x.HostPc.MachineName == host));
        }

        [Fact]
        public void MonitorPartialInfoSendsEveryMonitorOnceInBatchesUntilAnEmptyOne()
        {
            var host = Unique("host");
            SaveMonitors(Enumerable.Range(0, 105).Select(_ => NewMonitor(host)).ToArray());
            // The expected order is that of a full MonitorInfo request narrowed to HWP and HPN,
            // which takes in monitors from other tests too.
            var expected = Request(DataRequestType.MonitorInfo).Monitors.Where(x => x.ManufacturerName is "HWP" or "HPN").Select(x => x.MonitorId).ToList();
            // Cleared so that only the batches sent for the request below are counted.
            Web.Sent.Clear();

            FromWeb(CommandType.DataRequest, new PacketParserEngine { DataRequest = new DataRequest { RequestType = DataRequestType.MonitorPartialInfo } });

            var batches = Web.Sent.Select(x => x.Engine.DataResult).ToList();
            Assert.All(batches, x => Assert.Equal(DataRequestType.MonitorPartialInfo, x.RequestType));
            Assert.Empty(batches.Last().Monitors);
            Assert.Equal(101, batches[0].Monitors.Count);
            // The joined batches must equal the expected list in order, so no monitor is sent
            // twice or left out. The last batch is empty and marks the end.
            Assert.Equal(expected, batches.SelectMany(x => x.Monitors).Select(x => x.MonitorId));
        }

        [Fact]
        public void DashBoardStatusCountsTheManufacturersMonitors()
        {
            // Counts are taken before and after, because monitors from other tests are in them as
            // well.
            var before = Request(DataRequestType.DashBoardStatus).DashBoardStatus;
            var host = Unique("host");
            // The default monitor and the offline HPN one are counted and the DEL one is not:
            // total up 2, online up 1, offline up 1.
            SaveMonitors(NewMonitor(host), NewMonitor(host, "HPN", MonitorConnectionMode.Offline), NewMonitor(host, "DEL"));

            var after = Request(DataRequestType.DashBoardStatus).DashBoardStatus;

            Assert.Equal((before.TotalMonitors + 2, before.OnlineMonitors + 1, before.OfflineMonitors + 1), (after.TotalMonitors, after.OnlineMonitors, after.OfflineMonitors));
        }

        [Fact]
        public void FeatureValuesAndFeatureValueByFeatureReturnTheOwnersValues()
        {
            var monitor = SaveMonitors(NewMonitor(Unique("host")))[0];
            // Both values belong to the new monitor through its MonitorId given as TypeId.
            Database.SaveFeatureValues(new List<FeatureValueDto> { Value(VcpFunction.Red, 11, typeId: monitor.MonitorId), Value(VcpFunction.Blue, 12, typeId: monitor.MonitorId) });
            // Type "0" with the monitor's id as TypeId selects the values saved just above,
            // returned in save order: 11 then 12.
            var criteria = new Dictionary<string, string> { { "Type", "0" }, { "TypeId", monitor.MonitorId.ToString() } };

            Assert.Equal(new[] { 11, 12 }, Request(DataRequestType.FeatureValues, criteria).FeatureValues.Select(x => x.Value));

            // Adding FeatureEnum with Blue's number narrows the same criteria to the single Blue
            // value, 12.
            criteria["FeatureEnum"] = ((int)VcpFunction.Blue).ToString();
            var value = Assert.Single(Request(DataRequestType.FeatureValueByFeature, criteria).FeatureValues);
            Assert.Equal((12, (int)VcpFunction.Blue), (value.Value, value.Feature.FeatureEnum));
        }

        [Theory]
        [InlineData("hash-1", true, "Valid Credentials")]
        [InlineData("hash-2", false, "Invalid Password")]
        [InlineData(null, false, "Invalid User Name")]
        public void LoginValidateChecksTheWebUsersPasswordHash(string password, bool isValid, string message)
        {
            var userName = Unique("user");
            // Only the stored string "hash-1" is accepted; "hash-2" gives Invalid Password.
            Database.SaveOrUpdateWebUser(new List<UserDto> { new UserDto { UserName = userName, Password = "hash-1" } });

            // For the null case a fresh unknown user name is sent instead, so the reply reports
            // the user rather than the password.
            var status = Request(DataRequestType.LoginValidate, new Dictionary<string, string> { { "UserName", password == null ? Unique("nobody") : userName }, { "Password", password } }).LoginStatus;

            Assert.Equal((isValid, message), (status.IsValidCredentials, status.StatusMessage));
        }

        [Fact]
        public void UserPreferenceReturnsTheUsersPreferences()
        {
            var userName = Unique("user");
            Database.SaveOrUpdateWebUser(new List<UserDto> { new UserDto { UserName = userName, Password = "hash" } });
            Database.SaveOrUpdateUserPreference(new List<UserPreferencesDto> { new UserPreferencesDto { UserName = userName, PreferenceName = "Theme", PreferenceValue = "Dark" } });

            var preference = Assert.Single(Request(DataRequestType.UserPreference, new Dictionary<string, string> { { "UserName", userName } }).UserPreferencesDtOs);

            Assert.Equal((userName, "Theme", "Dark"), (preference.UserName, preference.PreferenceName, preference.PreferenceValue));
        }

        [Fact]
        public void PreferenceDataStoresAndUpdatesAndFailsForAnUnknownUser()
        {
            var userName = Unique("user");
            Database.SaveOrUpdateWebUser(new List<UserDto> { new UserDto { UserName = userName, Password = "hash" } });
            // Sends one Theme preference for a user as a PreferenceData result and returns the
            // agent's ack.
            AckResponse Save(string user, string value) => Result(new DataResult
            {
                RequestType = DataRequestType.PreferenceData,
                UserPreferencesDtOs = new List<UserPreferencesDto> { new UserPreferencesDto { UserName = user, PreferenceName = "Theme", PreferenceValue = value } }
            });

            // Light is saved before Dark, as tuple elements are evaluated left to right. The first
            // ack must be of type UserPreference and the second must succeed.
            Assert.Equal((AckType.UserPreference, AckStatus.Success), (Save(userName, "Light").AckType, Save(userName, "Dark").AckStatus));
            // A single row holding Dark shows the second save updated the first instead of adding
            // a row.
            Assert.Equal("Dark", Assert.Single(Database.GetUserPreferenceByUsername(userName)).PreferenceValue);
            // A user name that was never saved makes the store fail.
            Assert.Equal(AckStatus.Fail, Save(Unique("nobody"), "Dark").AckStatus);
        }

        [Fact]
        public void UserAdGroupListsDirectoryUsersWithTheirGroups()
        {
            var userName = Unique("user");
            // The user exists only through a directory group and never as a web user, which the
            // reply must show with IsWebUser false.
            Database.SaveByUserName(userName, new List<AdGroup> { new AdGroup { GroupUniqueName = "CN=" + userName, GroupFriendlyName = "Group of " + userName } });

            var user = Assert.Single(Request(DataRequestType.UserAdGroup).UsersAdGroup, x => x.UserName == userName);

            // Groups are listed by their friendly name.
            Assert.Equal(new[] { "Group of " + userName }, user.AdGroups);
            Assert.False(user.IsWebUser);
        }

        [Fact]
        public void SaveProfileStoresItWithItsFeatureValuesAndProfileDataListsIt()
        {
            var name = Unique("profile");

            // The profile has ProfileId -5. The Red value's TypeId matches it, while the Green
            // value's 99 matches no profile in the result, so only Red 30 may end up stored with
            // the profile.
            var ack = Result(new DataResult
            {
                RequestType = DataRequestType.SaveProfile,
                ProfileDtOs = new List<ProfileDto> { new ProfileDto { ProfileId = -5, ProfileUniqueName = name } },
                FeatureValues = new List<FeatureValueDto> { Value(VcpFunction.Red, 30, FeatureValueType.Profile, -5), Value(VcpFunction.Green, 31, FeatureValueType.Profile, 99) }
            });

            Assert.Equal((AckType.Profile, AckStatus.Success), (ack.AckType, ack.AckStatus));
            // The stored profile is found by name, and the id read back from ProfileData is used
            // for the value lookup.
            var profile = Assert.Single(Request(DataRequestType.ProfileData).ProfileDtOs, x => x.ProfileUniqueName == name);
            var value = Assert.Single(Database.GetFeatureValues(FeatureValueType.Profile, profile.ProfileId));
            Assert.Equal((30, (int)VcpFunction.Red), (value.Value, value.Feature.FeatureEnum));
        }

        [Fact]
        public void DeleteProfileRemovesItWithItsValuesAndLinks()
        {
            var name = Unique("profile");
            // Saved with no feature list; its value and its monitor link are added separately
            // below.
            Database.SaveProfileAndFeature(new List<ProfileDto> { new ProfileDto { ProfileUniqueName = name } }, null);
            var profileId = Database.GetAllProfiles().Single(x => x.ProfileUniqueName == name).ProfileId;
            Database.SaveFeatureValues(new List<FeatureValueDto> { Value(VcpFunction.Red, 1, FeatureValueType.Profile, profileId) });
            var monitor = SaveMonitors(NewMonitor(Unique("host")))[0];
            // Links the profile to a monitor, so the delete runs on a profile that still has a
            // monitor link.
            Database.SaveMonitorProfile(new List<string> { monitor.SerialNumber }, profileId);

            var ack = RequestAck(DataRequestType.DeleteProfile, "ProfileUniqueName", name);

            Assert.Equal((AckType.ProfileDelete, AckStatus.Success), (ack.AckType, ack.AckStatus));
            Assert.DoesNotContain(Database.GetAllProfiles(), x => x.ProfileUniqueName == name);
            // The profile's values go with it, looked up by the id it had.
            Assert.Empty(Database.GetFeatureValues(FeatureValueType.Profile, profileId));
        }

        [Fact]
        public void ProfileMonitorInfoSendsTheProfilesCommandsToEachHostAndStoresTheProfilePerMonitor()
        {
            var name = Unique("profile");
            Database.SaveProfileAndFeature(new List<ProfileDto> { new ProfileDto { ProfileUniqueName = name } }, null);
            var profile = Database.GetAllProfiles().Single(x => x.ProfileUniqueName == name);
            Database.SaveFeatureValues(new List<FeatureValueDto> { Value(VcpFunction.Red, 30, FeatureValueType.Profile, profile.ProfileId) });
            var (hostA, hostB) = (Unique("host"), Unique("host"));
            // Monitors 0 and 2 are on host A and monitor 1 on host B.
            var monitors = SaveMonitors(NewMonitor(hostA), NewMonitor(hostB), NewMonitor(hostA));

            var ack = Result(new DataResult { RequestType = DataRequestType.ProfileMonitorInfo, Monitors = monitors, ProfileDtOs = new List<ProfileDto> { profile } });

            Assert.Equal((AckType.ApplyProfile, AckStatus.Success), (ack.AckType, ack.AckStatus));
            // One packet per host, in the order the hosts first appear in the monitor list.
            Assert.Equal(new[] { hostA, hostB }, Hosts.Sent.Select(x => x.Host));
            var toA = Hosts.Sent[0].Engine.CommandPacket;
            Assert.Equal((CommandType.Command, GetSet.Set), (Hosts.Sent[0].Header.CommandType, toA.GetSet));
            // Host A's one Set command carries both of its monitors' serial numbers in list order,
            // and a single command from the profile's one value: Red at 30.
            Assert.Equal(new[] { monitors[0].SerialNumber, monitors[2].SerialNumber }, toA.MonitorSerialNumbers);
            Assert.Equal(((ushort)VcpFunction.Red, 30u), (toA.Commands.Single().CommandId, toA.Commands.Single().Value));
            Assert.Equal(new[] { monitors[1].SerialNumber }, Hosts.Sent[1].Engine.CommandPacket.MonitorSerialNumbers);
            using var context = new DbLayerContext();
            // One monitor-profile row per monitor, three in all, read directly through a
            // DbLayerContext.
            Assert.Equal(3, context.MonitorProfiles.Count(x => x.Profile.ProfileId == profile.ProfileId));
            // A link that fails with an error, here for want of a serial number list, fails the save.
            Assert.False(Database.SaveMonitorProfile(null, profile.ProfileId));
        }

        [Fact]
        public void TagJobsSaveListApplyFindAndRemoveTags()
        {
            var tag = new TagDto { TagUniqueName = Unique("tag") };
            var monitor = SaveMonitors(NewMonitor(Unique("host")))[0];
            var bySerial = new Dictionary<string, string> { { "SerialNumber", monitor.SerialNumber } };

            Assert.Equal((AckType.Tag, AckStatus.Success), Ack(Result(new DataResult { RequestType = DataRequestType.SaveTag, TagDtOs = new List<TagDto> { tag } })));
            Assert.Contains(Request(DataRequestType.TagData).TagDtOs, x => x.TagUniqueName == tag.TagUniqueName);
            // The same DataResult is reused: it is applied twice here and later sent as RemoveTag.
            var apply = new DataResult { RequestType = DataRequestType.ApplyTag, TagDtOs = new List<TagDto> { tag }, Monitors = new List<MonitorDto> { monitor } };
            Assert.Equal((AckType.ApplyTag, AckStatus.Success), Ack(Result(apply)));
            // Applying a tag the monitor already has still succeeds, and the single tag found next
            // shows no second link was made.
            Assert.Equal(AckStatus.Success, Result(apply).AckStatus);
            Assert.Equal(tag.TagUniqueName, Assert.Single(Request(DataRequestType.TagDataByMonitors, bySerial).TagDtOs).TagUniqueName);
            // Only the request type changes, so the removal targets the same tag and monitor.
            apply.RequestType = DataRequestType.RemoveTag;
            Assert.Equal((AckType.RemoveTag, AckStatus.Success), Ack(Result(apply)));
            Assert.Empty(Request(DataRequestType.TagDataByMonitors, bySerial).TagDtOs);
            // Removing a link that is already gone acks Fail.
            Assert.Equal(AckStatus.Fail, Result(apply).AckStatus);
        }

        [Fact]
        public void DeleteTagDeletesEachTagOfATildeList()
        {
            var names = new[] { Unique("tag"), Unique("tag") };
            Database.SaveOrUpdateTag(names.Select(x => new TagDto { TagUniqueName = x }).ToList());

            // Several tag names go into one criteria value, joined with a tilde.
            var ack = RequestAck(DataRequestType.DeleteTag, "TagUniqueName", string.Join("~", names));

            Assert.Equal((AckType.TagDelete, AckStatus.Success), Ack(ack));
            Assert.DoesNotContain(Database.GetAllTags(), x => names.Contains(x.TagUniqueName));
        }

        [Fact]
        public void SchedulerJobsSaveListAndDeleteAndTellTheMonitorsHost()
        {
            var host = Unique("host");
            var monitor = SaveMonitors(NewMonitor(host))[0];
            var name = Unique("scheduler");

            // The scheduler names its monitor only by serial number, yet the packet relayed to the
            // host must carry that monitor's MonitorId.
            var saved = Result(new DataResult
            {
                RequestType = DataRequestType.SaveScheduler,
                SchedulerDtOs = new List<SchedulerDto> { new SchedulerDto { SchedulerUniqueName = name, Monitor = new MonitorDto { SerialNumber = monitor.SerialNumber } } }
            });

            Assert.Equal((AckType.Scheduler, AckStatus.Success), Ack(saved));
            // Saving sends exactly one packet to hosts: an AddScheduler result to the monitor's
            // host.
            var added = Assert.Single(Hosts.Sent);
            Assert.Equal((host, DataRequestType.AddScheduler), (added.Host, added.Engine.DataResult.RequestType));
            Assert.Equal(monitor.MonitorId, added.Engine.DataResult.SchedulerDtOs.Single().Monitor.MonitorId);
            // With MonitorId in the criteria only that monitor's schedulers return; without
            // criteria every scheduler is listed.
            var byMonitor = Request(DataRequestType.SchedulerData, new Dictionary<string, string> { { "MonitorId", monitor.MonitorId.ToString() } }).SchedulerDtOs;
            Assert.Equal(name, Assert.Single(byMonitor).SchedulerUniqueName);
            Assert.Contains(Request(DataRequestType.SchedulerData).SchedulerDtOs, x => x.SchedulerUniqueName == name);

            Assert.Equal((AckType.SchedulerDelete, AckStatus.Success), Ack(RequestAck(DataRequestType.DeleteScheduler, "SchedulerUniqueName", name)));
            // Deleting sends the same host a DeleteScheduler result as its latest packet.
            var deleted = Hosts.Sent.Last();
            Assert.Equal((host, CommandType.DataResult, DataRequestType.DeleteScheduler), (deleted.Host, deleted.Header.CommandType, deleted.Engine.DataResult.RequestType));
            Assert.Empty(Database.GetSchedulerByMonitor(monitor.MonitorId));
        }

        [Fact]
        public void WebUserJobsSaveListAndDeleteWebUsers()
        {
            var userName = Unique("user");

            var saved = Result(new DataResult { RequestType = DataRequestType.SaveWebUser, Users = new List<UserDto> { new UserDto { UserName = userName, Password = "hash" } } });

            Assert.Equal((AckType.WebUser, AckStatus.Success), Ack(saved));
            var byName = new Dictionary<string, string> { { "UserName", userName } };
            // A user saved through SaveWebUser reports IsWebUser true, unlike the directory-only
            // user in the group test.
            Assert.True(Assert.Single(Request(DataRequestType.WebUser, byName).Users).IsWebUser);
            Assert.Contains(Request(DataRequestType.WebUser).Users, x => x.UserName == userName);
            Assert.Equal((AckType.DeleteWebUser, AckStatus.Success), Ack(RequestAck(DataRequestType.DeleteWebUser, "UserName", userName)));
            // After the delete the name finds no user.
            Assert.Empty(Request(DataRequestType.WebUser, byName).Users);
        }

        [Fact]
        public void DeleteMonitorDeletesEachSerialNumberWithItsLinks()
        {
            var host = Unique("host");
            var monitors = SaveMonitors(NewMonitor(host), NewMonitor(host));
            var tag = new TagDto { TagUniqueName = Unique("tag") };
            Database.SaveOrUpdateTag(new List<TagDto> { tag });
            // The tag is linked to both monitors, so the delete runs on monitors that still have
            // tag links.
            Database.ApplyTagToMonitor(tag, monitors);

            // Serial numbers go into one criteria value separated by commas, unlike the tilde used
            // for tag names.
            var ack = RequestAck(DataRequestType.DeleteMonitor, "SerialNumber", string.Join(",", monitors.Select(x => x.SerialNumber)));

            Assert.Equal((AckType.DeleteMonitors, AckStatus.Success), Ack(ack));
            Assert.DoesNotContain(Database.GetAllMonitors(null), x => x.HostPc.MachineName == host);
            // The tag itself outlives the monitors: a made-up name fails to delete, while the real
            // tag still can be deleted.
            Assert.False(Database.DeleteTag(tag.TagUniqueName + "-unknown"));
            Assert.True(Database.DeleteTag(tag.TagUniqueName));
        }

        [Fact]
        public void OnBoardAndInactiveMonitorJobs()
        {
            var serials = new[] { Unique("SN"), Unique("SN") };
            // An offline monitor saved the usual way, which the inactive list must include.
            var offline = SaveMonitors(NewMonitor(Unique("host"), mode: MonitorConnectionMode.Offline))[0];

            var saved = Result(new DataResult { RequestType = DataRequestType.OnBoardMonitor, OnBoardMonitorDtOs = serials.Select(x => new OnBoardMonitorDto { SerialNumber = x }).ToList() });

            Assert.Equal((AckType.OnBoardMonitor, AckStatus.Success), Ack(saved));
            var inactive = Request(DataRequestType.InactiveMonitorData);
            // Where keeps only this test's serial numbers in returned order, so the on-boarded
            // ones must come back in the order sent.
            Assert.Equal(serials, inactive.OnBoardMonitorDtOs.Select(x => x.SerialNumber).Where(serials.Contains));
            Assert.Contains(inactive.Monitors, x => x.SerialNumber == offline.SerialNumber);
            // Every monitor in the inactive list is offline.
            Assert.All(inactive.Monitors, x => Assert.Equal(MonitorConnectionMode.Offline, x.ConnectionMode));

            // Deleting takes the same comma-joined serial list.
            Assert.Equal((AckType.DeleteOnBoardMonitors, AckStatus.Success), Ack(RequestAck(DataRequestType.DeleteOnBoardMonitor, "SerialNumber", string.Join(",", serials))));
            Assert.DoesNotContain(Database.GetAllOnBoardMonitors(), x => serials.Contains(x.SerialNumber));
        }

        [Theory]
        [InlineData(DataRequestType.DeleteProfile, "ProfileUniqueName", AckType.ProfileDelete)]
        [InlineData(DataRequestType.DeleteTag, "TagUniqueName", AckType.TagDelete)]
        [InlineData(DataRequestType.DeleteWebUser, "UserName", AckType.DeleteWebUser)]
        [InlineData(DataRequestType.DeleteMonitor, "SerialNumber", AckType.DeleteMonitors)]
        [InlineData(DataRequestType.DeleteOnBoardMonitor, "SerialNumber", AckType.DeleteOnBoardMonitors)]
        public void DeletingSomethingUnknownAcksFail(DataRequestType requestType, string key, AckType ackType)
        {
            // Each delete request gets a fresh name that matches nothing and must ack Fail under
            // its own ack type.
            Assert.Equal((ackType, AckStatus.Fail), Ack(RequestAck(requestType, key, Unique("unknown"))));
        }

        [Fact]
        public void FileTransferSendsEachHostItsOwnFileAndStoresApplyingStatus()
        {
            var file = new FileParser { FileContent = FileContent.VcpCodeAndValues };
            // Host a has two monitors and host b one, three serial numbers in all.
            file.Hosts.Add(new FileHost { HostName = "host-a", MonitorSerialNumbers = new List<string> { Unique("SN"), Unique("SN") } });
            file.Hosts.Add(new FileHost { HostName = "host-b", MonitorSerialNumbers = new List<string> { Unique("SN") } });

            // A file with no host list goes nowhere, and its failed status write stops neither the agent nor the next file.
            FromWeb(CommandType.FileTransfer, new FileParser { FileContent = FileContent.VcpCodeAndValues, Hosts = null });
            FromWeb(CommandType.FileTransfer, file);

            // Only the second file reaches hosts, once per host in the file's order.
            Assert.Equal(new[] { "host-a", "host-b" }, Hosts.Sent.Select(x => x.Host));
            var toB = Assert.IsType<FileParser>(Hosts.Sent[1].Payload);
            // Host b's copy lists only its own host entry.
            Assert.Equal((FileContent.VcpCodeAndValues, "host-b"), (toB.FileContent, Assert.Single(toB.Hosts).HostName));
            var serials = file.Hosts.SelectMany(x => x.MonitorSerialNumbers).ToList();
            List<TransferStatus> stored = null;
            // Statuses are written in the background, so the test polls up to 50 times at 100 ms
            // for all three, with a new context each round.
            for (var i = 0; i < 50 && stored?.Count != 3; i++)
            {
                Thread.Sleep(100);
                using var context = new DbLayerContext();
                stored = new TransferStatusService(context).GetBySerialNumberAndTransferType(serials, TransferType.Applying);
            }

            Assert.Equal(3, stored.Count);
            // Each status is stored as NotApplicable under the Applying transfer type.
            Assert.All(stored, x => Assert.Equal(AckStatus.NotApplicable, x.AckStatus));
        }

        [Fact]
        public void TransferStatusReturnsMonitorMetaDataStatusOfTheSerialNumbers()
        {
            var serials = new[] { Unique("SN"), Unique("SN"), Unique("SN") };
            // Three serial numbers get MonitorMetaData statuses stored as Success.
            Database.AddOrUpdateFileTransferStatus(serials.Select(x => new TransferStatusDto { TransferType = TransferType.MonitorMetaData, MonitorSerialNumber = x, AckStatus = AckStatus.Success }).ToList());

            // TransferType "1" with a comma list of the first and third serials returns just those
            // two, in that order; "0" below returns none of these rows.
            var statuses = Request(DataRequestType.TransferStatus, new Dictionary<string, string> { { "TransferType", "1" }, { "SerialNumber", serials[0] + "," + serials[2] } }).TransferStatusDtOs;

            Assert.Equal(new[] { serials[0], serials[2] }, statuses.Select(x => x.MonitorSerialNumber));
            Assert.Empty(Request(DataRequestType.TransferStatus, new Dictionary<string, string> { { "TransferType", "0" }, { "SerialNumber", serials[0] } }).TransferStatusDtOs);
        }

        /// <summary>
        /// Pairs ack type and status so a single Assert.Equal checks both.
        /// </summary>
        private static (AckType, AckStatus) Ack(AckResponse ack) => (ack.AckType, ack.AckStatus);
    }
}
