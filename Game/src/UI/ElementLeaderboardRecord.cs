/*
 * One leaderboard row that keeps its record and writes it as a one-based place, a nick and a kill
 * count.
 */
using TMPro;
using UnityEngine;

namespace Game.UI {
    public class ElementLeaderboardRecord : MonoBehaviour {
        [field: SerializeField] public TextMeshProUGUI textDrawer { get; private set; }


        public LiveRecordLeaderboard Current { get; private set; }


        public void SetRecord(int place, LiveRecordLeaderboard record)
        {
            Current = record;
            // The place is zero-based, so 0 shows as "1.".
            textDrawer.text = $"{place + 1}. {record.nick}:<line-height=0>\n<align=right>{record.kills}</align>";
        }
    }
}
