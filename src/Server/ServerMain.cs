/*
 * Server-side relay and state holder for the train resource. On resource start it checks its own
 * folder name and a license through the licensing object. Only after both succeed does it load
 * station JSON from the resource and broadcast it. Most other handlers forward what one client
 * sends to every client. The server keeps just two pieces of shared state: the first set of index
 * strings a client submits, and the latest station JSON, which late clients can request.
 */
using TelleRen;
using CitizenFX.Core;
using CitizenFX.Core.Native;
using System;
using System.IO;
using System.Linq;
using static CitizenFX.Core.Native.API;

namespace JalbeLix.Server
{
    public class ServerMain : BaseScript
    {
        //Config Settings
        Config.Reader.iniconfig config = new Config.Reader.iniconfig("TelleRen-Trains", "settings.ini");

        //License
        licensing l = new licensing();

        //Script Variables
        bool isValid = false;


        //Train/Track Things
        string PassengerIndexes = "";
        /// <summary>
        /// The three index strings start empty; until some client calls SetIndexes, GetIndexes
        /// hands back empty strings.
        /// </summary>
        string MetroIndex = "";
        string FreightIndexes = "";
        /// <summary>
        /// First writer wins: once this is set, later SetIndexes calls are ignored for the life of
        /// the resource.
        /// </summary>
        bool IndexesSet = false;

        //Controller
        string TrainStationJsonData = "";

        public ServerMain()
        {
            EventHandlers["onResourceStart"] += new Action(OnTrainsResourceStart);
            EventHandlers["TrainPlayerSpawned"] += new Action<Player>(OnTrainPlayerSpawned);
            // HTTP responses are routed to the licensing object, whose Validate call waits for
            // them by token.
            EventHandlers["__cfx_internal:httpResponse"] += new Action<int, int, string, dynamic>(l.Response);
            EventHandlers["TelleRen-Trains:SetIndexes"] += new Action<Player, string, string, string>(SetIndexes);
            EventHandlers["TelleRen-Trains:GetIndexes"] += new Action<Player>(GetIndexes);
            EventHandlers["TelleRen-Trains:AnimateDoors"] += new Action<Player, int, int, float, float>(AnimateDoors);
            EventHandlers["TelleRen-Trains:SyncSparks"] += new Action<Player, int>(SyncSparks);
            EventHandlers["TelleRen-Trains:SyncMissionTrains"] += new Action<Player, string>(SyncMissionTrains);
            EventHandlers["TelleRen-Trains:SyncSpawned"] += new Action<Player, string>(SyncSpawned);
            EventHandlers["TelleRen-Trains:GetSpawned"] += new Action<Player>(GetSpawned);
            EventHandlers["TelleRen-Trains:UpdateTrainDecor"] += new Action<Player, int, int, bool, bool>(UpdateTrainDecor);
        }

        private void UpdateTrainDecor([FromSource] Player source, int TrainNetId, int DriverId, bool LeftDoors, bool RightDoors)
        {
            // TriggerClientEvent without a target player sends to every client, the sender
            // included; the door, sparks and mission-train relays below work the same way.
            TriggerClientEvent("TelleRen-Trains:Client:UpdateTrainDecor", TrainNetId, DriverId, LeftDoors, RightDoors);
        }

        private void SyncMissionTrains([FromSource] Player source, string missionTrains)
        {
            TriggerClientEvent("TelleRen-Trains:SyncMissionTrains_cl", missionTrains);
        }


        //Get everyone setup
        private void SetIndexes([FromSource] Player source, string passenger, string metro, string freight)
        {
            if (!IndexesSet)
            {
                PassengerIndexes = passenger;
                MetroIndex = metro;
                FreightIndexes = freight;
                IndexesSet = true;
            }
        }

        private void GetIndexes([FromSource] Player source)
        {
            source.TriggerEvent("TelleRen-Trains:SetClientIndexes", PassengerIndexes, MetroIndex, FreightIndexes);
        }

        private void OnTrainPlayerSpawned([FromSource] Player source)
        {
            // Clients are told to start only once validation has succeeded; players who spawn
            // earlier get nothing.
            if (isValid)
                source.TriggerEvent("StartBDT");
        }

        private async void OnTrainsResourceStart()
        {
            // The check compares this resource's own folder name with the expected one; on a
            // mismatch validation is never attempted, so isValid stays false.
            if (API.GetCurrentResourceName() != "TelleRen-Trains")
            {
                Debug.WriteLine("^3 TelleRen-Trains ^0license validation ^1failed: Folder was renamed, please see documentation at ^0TelleRenScripts.example");
                API.CancelEvent();
            }
            else
            {
                // The await resumes once the licensing object receives a reply, or after it stops
                // polling at about ten seconds.
                isValid = await l.Validate(2352);
                if (!isValid)
                {
                    API.CancelEvent();
                }
                else
                {
                    GetTrainStationData();
                }
            }
        }

        private void AnimateDoors([FromSource] Player source, int trainNetId, int doorIndex, float from, float to)
        {
            TriggerClientEvent("TelleRen-Trains:DoorSync", trainNetId, doorIndex, from, to);
        }

        private void SyncSparks([FromSource] Player source, int trainNetId)
        {
            TriggerClientEvent("TelleRen-Trains:SyncSparks_cl", trainNetId);
        }

        private void GetTrainStationData()
        {
            string data = "";

            // A missing or empty file leaves data empty, so clients are sent an empty string.
            string jsonData = LoadResourceFile("TelleRen-Trains", "data/trainstations.json");

            if (jsonData != null && jsonData != "")
            {
                using (StringReader reader = new StringReader(jsonData))
                {
                    data = reader.ReadToEnd();
                }
            }

            TrainStationJsonData = data;

            TriggerClientEvent("TelleRen-Trains:SyncSpawnedData", TrainStationJsonData);
        }

        private void GetSpawned([FromSource] Player source)
        {
            // Unlike GetIndexes, this sends the stored JSON to every client, not only the one
            // asking.
            TriggerClientEvent("TelleRen-Trains:SyncSpawnedData", TrainStationJsonData);
        }

        private void SyncSpawned([FromSource] Player source, string JsonData)
        {
            // The last client to sync replaces the stored JSON wholesale, and it is relayed to
            // everyone but the sender.
            TrainStationJsonData = JsonData;
            foreach (Player player in Players)
            {
                if (player != source)
                    player.TriggerEvent("TelleRen-Trains:SyncSpawnedData", TrainStationJsonData);
            }
        }
    }
}
