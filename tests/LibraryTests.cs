/*
 * Checks the shared library pieces the agent relies on: the fixed 10-byte packet header, the round
 * trip of payload objects through Utilities serialization, and the logger's level filter and
 * on/off switch.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.IO;
using IXVEVO.Displays.CommandEngine.PacketParser;
using IXVEVO.Displays.CommandEngine.ParserModel;
using IXVEVO.Displays.CommandEngine.Util;
using IXVEVO.Displays.Enum;
using IXVEVO.Displays.Log;
using Xunit;

namespace Backend.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void HeaderPacketIsTenLittleEndianBytesAndReadsBack()
        {
            // Each field uses distinct byte values, so the expected array shows both the field
            // order and the byte order.
            var header = new HeaderPacket { Version = 0x0102, PacketId = 0x0304, CommandType = CommandType.Ack, DataLength = 0x05060708 };
            var bytes = header.GetBytes();
            // Version 0x0102 becomes 02 01, PacketId 0x0304 becomes 04 03, CommandType Ack takes
            // two bytes as 04 00, and DataLength 0x05060708 becomes 08 07 06 05, ten bytes in all.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x04, 0x03, 0x04, 0x00, 0x08, 0x07, 0x06, 0x05 }, bytes);

            var read = new HeaderPacket();
            read.Create(bytes);
            Assert.Equal((0x0102, 0x0304, CommandType.Ack, 0x05060708u), (read.Version, read.PacketId, read.CommandType, read.DataLength));
        }

        [Fact]
        public void PayloadsComeBackAsTheTypeSent()
        {
            var packets = new List<PacketParserEngine>
            {
                new PacketParserEngine { CommandPacket = new CommandPacket { HostName = "host-1", GetSet = GetSet.Set } },
                new PacketParserEngine { MessagePacket = new MessagePacket { HostName = "host-2" } }
            };
            // Commands is added to without being assigned, so CommandPacket must create the list
            // itself.
            packets[0].CommandPacket.Commands.Add(new Command { CommandId = 0x16, Value = 50 });

            // The whole list must come back as a List of PacketParserEngine, not only its items.
            var list = Assert.IsType<List<PacketParserEngine>>(Utilities.DeserializeFromStream(Utilities.SerializeToStream(packets).ToArray()));
            Assert.Equal("host-1", list[0].CommandPacket.HostName);
            Assert.Equal(50u, Assert.Single(list[0].CommandPacket.Commands).Value);
            Assert.Equal("host-2", list[1].MessagePacket.HostName);

            var file = new FileParser { FileContent = FileContent.MonitorMetaData };
            file.Hosts.Add(new FileHost { HostName = "host-1", MonitorSerialNumbers = new List<string> { "SN1" } });
            var fileBack = Assert.IsType<FileParser>(Utilities.DeserializeFromStream(Utilities.SerializeToStream(file).ToArray()));
            Assert.Equal(FileContent.MonitorMetaData, fileBack.FileContent);
            Assert.Equal("SN1", Assert.Single(Assert.Single(fileBack.Hosts).MonitorSerialNumbers));
        }

        [Fact]
        public void LoggerWritesAtAndAboveItsLevelAndNothingWhenDisabled()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The logs folder does not exist yet, so the logger must create it before writing.
            var path = Path.Combine(folder, "logs", "agent.log");
            var logger = new Logger(path, EventLevel.Warning, true);
            logger.WriteLog(EventLevel.Error, "error line");
            logger.WriteLog(EventLevel.Warning, "warning line");
            logger.WriteLog(EventLevel.Informational, "info line");
            var text = File.ReadAllText(path);
            // Each line holds the level name followed by a space and the message.
            Assert.Contains("Error error line", text);
            Assert.Contains("Warning warning line", text);
            Assert.DoesNotContain("info line", text);

            var disabledPath = Path.Combine(folder, "disabled.log");
            // With logging disabled, even a Critical entry at Verbose level writes nothing, and
            // the file is never created.
            new Logger(disabledPath, EventLevel.Verbose, false).WriteLog(EventLevel.Critical, "critical line");
            Assert.False(File.Exists(disabledPath));
            Directory.Delete(folder, true);
        }
    }
}
