/*
 * At start, copies displayText into the assigned text field with each <VERSION> token replaced by
 * the application version; without a text field it does nothing.
 */
using TMPro;
using UnityEngine;

namespace IxvoRo.UnityExtensions.Components
{
    public class PanelVersionDraw : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI textVersion;
        [SerializeField, TextArea] private string displayText;

        void Start()
        {
            if (textVersion)
            {
                textVersion.text = displayText.Replace("<VERSION>", Application.version);
            }
        }
    }
}
