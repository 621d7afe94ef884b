/*
 * One serializable leaderboard row: a nickname with its kill count and lifetime.
 */
using System;
using UnityEngine;

namespace Game
{
    [Serializable]
    public struct LiveRecordLeaderboard
    {
        public string nick;
        public int    kills;
        public float  lifeTime;
    }
}
