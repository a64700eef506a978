/*
 * Plain data holders: a train with its owner id, left and right door states and carriages; each
 * carriage's index, network id and model; and a mission train's id and idle-timer start.
 */
using System;
using System.Collections.Generic;

namespace TelleRen.Models
{
    public class Train
    {
        public int NetOwnerId { get; set; }
        public bool LeftDoorsOpen { get; set; }
        public bool RightDoorsOpen { get; set; }
        public List<Carriage> Carriages { get; set; }
    }

    public class Carriage
    {
        public int Index { get; set; }
        public int NetId { get; set; }
        public string Model { get; set; }
    }

    public class MissionTrain
    {
        public int NetId { get; set; }
        public float IdleTimerStart { get; set; }
    }
}
