/*
 * After movement each frame, casts a ray along the gun's forward axis. On a hit, it moves the UI
 * crosshair to the hit point's screen position and draws a thin line from the gun to that point.
 */
using Game.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game {
    public class RaycastCrosshair : MonoBehaviour {
        public Camera playerCamera;
        public GameObject gunObject;
        public float maxRaycastDistance = 100f;
        private Image crosshairImage;

        [SerializeField] private LineRenderer lineRenderer;


        void Start()
        {
            // Needs PanelGameplay's singleton to exist before this Start runs.
            crosshairImage = PanelGameplay.Singleton.Crosshair;

            lineRenderer.positionCount = 2;
            lineRenderer.startWidth = 0.02f;
            lineRenderer.endWidth = 0.02f;
            lineRenderer.enabled = false;
        }

        void LateUpdate()
        {
            Ray ray = new(gunObject.transform.position, gunObject.transform.forward * maxRaycastDistance);

            if (Physics.Raycast(ray, out var hit, maxRaycastDistance)) {
                UpdateCrosshairPosition(hit.point);
                UpdateLineRenderer(ray.origin, hit.point);
            }
            else {
                // On a miss only the line is hidden, and the crosshair stays where the last hit
                // put it.
                lineRenderer.enabled = false;
            }
        }

        void UpdateCrosshairPosition(Vector3 hitPoint)
        {
            Vector2 screenPos = playerCamera.WorldToScreenPoint(hitPoint);
            crosshairImage.rectTransform.position = screenPos;
        }

        void UpdateLineRenderer(Vector3 startPoint, Vector3 endPoint)
        {
            lineRenderer.enabled = true;
            lineRenderer.SetPosition(0, startPoint);
            lineRenderer.SetPosition(1, endPoint);
        }
    }
}
