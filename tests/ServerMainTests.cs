/*
 * Runs the resource's server script, ServerMain, through the host: each test gets a fresh class
 * instance, resets the host's shared static lists, creates a new ServerMain and captures Console
 * output in a StringWriter. Events go in through Host.TriggerEvent, and the checks read Host.Sent
 * and the captured text. Tests run one at a time because they all share Host's static state and
 * Console.Out. The licence server always refuses, so one test sets ServerMain's private fields by
 * reflection to reach the code behind the licence check. Other tests call iniconfig and licensing
 * directly.
 */
using CitizenFX.Core;
using Config.Reader;
using JalbeLix.Server;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelleRen.Tests
{
    //ServerMain as FXServer creates it, with events carried by the stand-in host
    public class ServerMainTests
    {
        /// <summary>
        /// With the usual bin/&lt;configuration&gt;/&lt;framework&gt;/ output folder, four steps up
        /// leave the tests project, so this is the TelleRen-Trains folder beside it.
        /// </summary>
        static readonly string Resource = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../TelleRen-Trains"));
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Start puts these same instances into Host.Players, so Assert.Same can match a sent
        /// event's target against them.
        /// </summary>
        readonly Player one = new Player("1"), two = new Player("2"), three = new Player("3");
        ServerMain server;

        static ServerMainTests()
        {
            //licensing.ResourceName is read once per process
            Host.ResourcePath = Resource;
            // ResourcePath has to be set before this forced type initialisation, so licensing
            // keeps the real resource's name even after a test points Host.ResourcePath at a
            // temporary folder.
            RuntimeHelpers.RunClassConstructor(typeof(licensing).TypeHandle);
        }

        public ServerMainTests()
        {
            Start(Resource);
        }

        void Start(string folder)
        {
            // All of these lists are static, so a previous test's players, records and ServerMain
            // would otherwise remain and still receive events.
            Host.ResourcePath = folder;
            Host.Scripts.Clear();
            Host.Sent.Clear();
            Host.Players.Clear();
            Host.Players.AddRange(new[] { one, two, three });
            // Redirected before ServerMain is created, so output written during construction is
            // captured too.
            Console.SetOut(output);
            server = new ServerMain();
        }

        static string NewFolder(string name)
        {
            // The GUID folder keeps each call unique while the last segment stays the given name;
            // GetCurrentResourceName returns that segment, so NewFolder("Trains") gives the
            // resource name "Trains".
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), name)).FullName;
        }

        void AssertSent(Player target, string name, params object[] args)
        {
            // Requires exactly one recorded event, then clears the list so the next check starts
            // from empty.
            SentEvent sent = Assert.Single(Host.Sent);
            Assert.Same(target, sent.Target);
            Assert.Equal(name, sent.Name);
            Assert.Equal(args, sent.Args);
            Host.Sent.Clear();
        }

        [Fact]
        public void StartIsRefusedByTheLicenceServer()
        {
            // The licence reply is posted to the host's queue and is handled within the same
            // TriggerEvent, so its message is already in the output when the call returns true.
            Assert.True(Host.TriggerEvent("onResourceStart", null, "TelleRen-Trains"));
            Assert.Contains("license validation ^1failed: License key not valid", output.ToString());
            Assert.Empty(Host.Sent);

            // After the refusal a spawn must produce nothing, not even StartBDT.
            Host.TriggerEvent("TrainPlayerSpawned", one);
            Assert.Empty(Host.Sent);
        }

        [Fact]
        public void RenamedFolderIsCancelledWithoutLicenceRequest()
        {
            Start(NewFolder("Trains"));
            // Only LicenceServer.Answer raises this counter, so an unchanged count shows that no
            // request reached the licence server.
            int requests = LicenceServer.Requests;

            Assert.True(Host.TriggerEvent("onResourceStart", null, "Trains"));
            Assert.Contains("failed: Folder was renamed", output.ToString());
            Assert.Equal(requests, LicenceServer.Requests);
        }

        [Fact]
        public void BehindTheLicenceStationDataGoesToAllAndStartBDTToTheSpawnedPlayer()
        {
            // Reflection depends on the exact private names isValid and GetTrainStationData;
            // renaming either makes this test fail at run time rather than at compile time.
            typeof(ServerMain).GetField("isValid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(server, true);
            typeof(ServerMain).GetMethod("GetTrainStationData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(server, null);
            // The file's text is expected unchanged, as the single argument, sent to all.
            AssertSent(null, "TelleRen-Trains:SyncSpawnedData", File.ReadAllText(Path.Combine(Resource, "data/trainstations.json")));

            Host.TriggerEvent("TrainPlayerSpawned", two);
            AssertSent(two, "StartBDT");
        }

        [Fact]
        public void FirstIndexesWinAndGetAnswersTheAskingPlayer()
        {
            Host.TriggerEvent("TelleRen-Trains:SetIndexes", one, "p1", "m1", "f1");
            // The second player's values must be ignored; the GetIndexes answer below shows p1, m1
            // and f1 were kept.
            Host.TriggerEvent("TelleRen-Trains:SetIndexes", two, "p2", "m2", "f2");
            Assert.Empty(Host.Sent);

            Host.TriggerEvent("TelleRen-Trains:GetIndexes", two);
            AssertSent(two, "TelleRen-Trains:SetClientIndexes", "p1", "m1", "f1");
        }

        [Theory]
        [InlineData("TelleRen-Trains:AnimateDoors", "TelleRen-Trains:DoorSync", 5, 1, 0f, 1.5f)]
        [InlineData("TelleRen-Trains:SyncSparks", "TelleRen-Trains:SyncSparks_cl", 7)]
        [InlineData("TelleRen-Trains:SyncMissionTrains", "TelleRen-Trains:SyncMissionTrains_cl", "[1,2]")]
        [InlineData("TelleRen-Trains:UpdateTrainDecor", "TelleRen-Trains:Client:UpdateTrainDecor", 3, 4, true, false)]
        public void EventIsRelayedToAll(string eventName, string clientEvent, params object[] args)
        {
            Host.TriggerEvent(eventName, one, args);
            AssertSent(null, clientEvent, args);
        }

        [Fact]
        public void SpawnedSyncReachesOthersAndGetSendsStoredDataToAll()
        {
            Host.TriggerEvent("TelleRen-Trains:SyncSpawned", two, "[1]");
            // Sent to each player other than the sender, in Host.Players order: two is skipped,
            // leaving one then three.
            Assert.Equal(new[] { one, three }, Host.Sent.ConvertAll(sent => sent.Target));
            Assert.All(Host.Sent, sent => Assert.Equal(new object[] { "[1]" }, sent.Args));
            Host.Sent.Clear();

            Host.TriggerEvent("TelleRen-Trains:GetSpawned", one);
            // The data stored by the sync goes out to all, although only player one asked.
            AssertSent(null, "TelleRen-Trains:SyncSpawnedData", "[1]");
        }

        [Fact]
        public void IniconfigReadsSectionsCommentsRepeatsAndFallsBack()
        {
            string folder = NewFolder("Ini");
            // A line starting with ';' is a comment, so ";Name = hidden" must not count; Count
            // appears twice, once with a value that is not a number.
            File.WriteAllText(Path.Combine(folder, "settings.ini"), "; top\n[General]\nName = Trains\n;Name = hidden\nSpeed = 1.5\nCount = 3\nCount = x\nOn = true\n[Other]\nName = Other\n");
            Host.ResourcePath = folder;
            // The resource name "Ini" matches the new folder's last segment, which is what
            // GetCurrentResourceName returns for it.
            iniconfig config = new iniconfig("Ini", "settings.ini");

            // Section and key lookups ignore case: "general" and "NAME" find [General] Name.
            Assert.Equal("Trains", config.GetStringValue("general", "NAME", "-"));
            Assert.Equal("Other", config.GetStringValue("Other", "Name", "-"));
            // The second Count is reached under the name Count-2, while plain Count gives the
            // first value, 3.
            Assert.Equal("x", config.GetStringValue("General", "Count-2", "-"));
            Assert.Equal("-", config.GetStringValue("General", "Missing", "-"));
            Assert.Equal(3, config.GetIntValue("General", "Count", 0));
            Assert.Equal(1.5, config.GetDoubleValue("General", "Speed", 0));
            Assert.Equal(1.5f, config.GetFloatValue("General", "Speed", 0));
            Assert.True(config.GetBoolValue("General", "On", false));
            foreach (string key in new[] { "Name", "Missing" })
            {
                // "Name" holds "Trains", which is neither a number nor a bool, and "Missing" has
                // no entry, so each typed getter gives the fallback 9 or true.
                Assert.Equal(9, config.GetIntValue("General", key, 9));
                Assert.Equal(9, config.GetDoubleValue("General", key, 9));
                Assert.Equal(9f, config.GetFloatValue("General", key, 9));
                Assert.True(config.GetBoolValue("General", key, true));
            }
        }

        [Theory]
        [InlineData("not json", "Data Response Error")]
        [InlineData("{\"Success\":\"true\",\"CurrentVersion\":\"2.0\"}", "UPDATE AVAILABLE")]
        [InlineData("{\"Success\":\"true\",\"CurrentVersion\":\"1.0\"}", "v1.0 ^2is up to date")]
        [InlineData("{\"Success\":\"true\",\"CurrentVersion\":\"0.5\"}", "v1.0 ^1is newer than the latest version")]
        public void LicenceResponseReadsBodyAndComparesVersion(string body, string expected)
        {
            // Calls the response handler directly with status 200; the resource's own version, 1.0
            // as the output shows, is compared with CurrentVersion: 2.0 reports an update, 1.0 up
            // to date, 0.5 a newer local copy, and a body that is not JSON gives the error.
            new licensing().Response(1, 200, body, null);
            Assert.Contains(expected, output.ToString());
        }
    }
}
