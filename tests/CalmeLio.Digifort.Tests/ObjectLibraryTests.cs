/*
 * Checks the Digifort server and camera object types against the host's object library. The host
 * must create servers with the Digifort video protocol, and each type's CopyTo must carry over
 * only a fixed set of settings while the rest keep a fresh object's defaults. The time zone key
 * must cope with unset and null values, and every resource-text attribute on the types and their
 * properties must resolve to text.
 */
namespace CalmeLio.Digifort.Tests
{
    using System;
    using System.Linq;
    using System.Reflection;
    using CalmeLio.Object.Digifort.Objects;
    using SoftwareHouse.CrossFire.Common.ClientInterfaceLayer;
    using SoftwareHouse.CrossFire.Common.Core;
    using SoftwareHouse.CrossFire.Common.VideoObjectDefinitions;
    using Xunit;

    public class ObjectLibraryTests
    {
        [Fact]
        public void ServerCreatedByTheHostUsesTheDigifortProtocol()
        {
            // The object comes from the host connection's factory rather than a constructor, so
            // this checks what the host itself produces.
            DigifortServer server = (DigifortServer)ClientServerConnection.Instance.CreateObject(typeof(DigifortServer));

            Assert.Equal(VideoProtocolType.Digifort_Object, server.VideoProtocolEnum);
        }

        [Fact]
        public void ServerCopyToCopiesTheListedSettingsOnly()
        {
            DigifortServer source = new DigifortServer
            {
                Description = "d", Enabled = true, PollPeriod = 200, TimeZoneID = 7, UserID = "u", Password = "p", DecodedPassword = "dp",
                LivePort = 1, RemotePort = 2, Name = "n", IPAddress = "10.0.0.1", AlarmPort = 3, CommFailDelay = 4, Domain = "x", Template = true
            };
            DigifortServer target = new DigifortServer();

            source.CopyTo(target);

            Assert.Equal(new object[] { "d", true, 200, 7, "u", "p", "dp", 1, 2 },
                new object[] { target.Description, target.Enabled, target.PollPeriod, target.TimeZoneID, target.UserID, target.Password, target.DecodedPassword, target.LivePort, target.RemotePort });
            // A fresh DigifortServer holds empty strings, int.MinValue and false, so these values
            // show that CopyTo left Name through Template untouched.
            Assert.Equal(new object[] { "", "", int.MinValue, int.MinValue, "", false },
                new object[] { target.Name, target.IPAddress, target.AlarmPort, target.CommFailDelay, target.Domain, target.Template });
            DigifortCamera other = new DigifortCamera();
            // With a camera as the target, none of the server's settings carry over, so Enabled
            // keeps its default of false.
            source.CopyTo(other);
            Assert.False(other.Enabled);
        }

        [Fact]
        public void TimeZoneKeyMapsUnsetToZeroAndIgnoresNull()
        {
            DigifortServer server = new DigifortServer();
            // With TimeZoneID never set, the key still exists and its first value is 0.
            Assert.Equal(0, server.TimeZoneKey.Values[0]);

            server.TimeZoneKey = new ObjectKey(typeof(SoftwareHouse.CrossFire.Common.Objects.TimeZone), 5);
            // Assigning null is ignored rather than clearing the key, so the ID of 5 taken from
            // the previous key survives.
            server.TimeZoneKey = null;

            Assert.Equal(5, server.TimeZoneID);
        }

        [Theory]
        [InlineData(VideoCameraType.PTZ)]
        [InlineData(VideoCameraType.Fixed)]
        public void CameraCopyToCopiesCameraTypeAndEnabledOnly(VideoCameraType type)
        {
            DigifortCamera source = new DigifortCamera { CameraType = type, Enabled = true, Name = "Lobby", Motion = true };
            DigifortCamera target = new DigifortCamera();

            source.CopyTo(target);

            Assert.Equal(type, target.CameraType);
            Assert.True(target.Enabled);
            Assert.Equal("", target.Name);
            Assert.False(target.Motion);
        }

        [Fact]
        public void EveryDescriptionAndToolTipResolvesToText()
        {
            foreach (Type type in new[] { typeof(DigifortServer), typeof(DigifortCamera) })
            {
                var attributes = type.GetCustomAttributes<ResourceTextAttribute>()
                    .Concat(type.GetProperties().SelectMany(p => p.GetCustomAttributes<ResourceTextAttribute>())).ToList();
                Assert.NotEmpty(attributes);
                // The attribute's key is the failure message, which names the resource that has no
                // text.
                Assert.All(attributes, a => Assert.False(string.IsNullOrEmpty(a.Text), a.Key));
            }
        }
    }
}
