/*
 * Plays a recorded cinematic by sampling a RoadRollerScene at a frame value set from outside. The
 * spans map that frame to a named segment and a local frame within it. The sampled "user" pose
 * places the model relative to a ground point and facing, and it is passed on to the cinematic.
 * The stand is pinned beside the model during "hit" and far below ground otherwise. The roller
 * appears partway through "atk", with its named children posed from the scene.
 */
using System.Collections.Generic;
using JJBAMod.Modules.Stands;
using RoR2;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    /// <summary>
    /// Running before default-order scripts means the poses are written before other LateUpdate
    /// code reads them in the same frame.
    /// </summary>
    [DefaultExecutionOrder(-100)]
    public class RoadRollerPlacer : MonoBehaviour
    {
        /// <summary>
        /// A span covers overall frames from start to start + frames.
        /// </summary>
        public struct Span
        {
            public string segment;
            public float start;
            public float frames;
        }

        public RoadRollerScene scene;
        public Span[] spans;
        public Transform model;
        public Vector3 ground;
        public Quaternion facing;
        public float scale;
        public float standScale;
        public StandCinematic cinematic;
        public StandUser standUser;
        public GameObject roller;
        public float frame;
        public float rollerAppearFrame = 66f;
        /// <summary>
        /// Maps every transform under the roller by name so scene tracks can find parts; a
        /// duplicate name keeps the last one found.
        /// </summary>
        private readonly Dictionary<string, Transform> parts = new Dictionary<string, Transform>();
        private bool rollerHeld;

        private void Start()
        {
            if (!roller) return;
            foreach (var t in roller.GetComponentsInChildren<Transform>(true))
                parts[t.name] = t;
            roller.SetActive(false);
        }

        private void LateUpdate()
        {
            if (spans == null || scene == null) return;

            // Falls back to the last span when the frame is past every end. For spans (0, 100) and
            // (100, 50), frame 120 picks the second with local frame 20.
            Span span = spans[spans.Length - 1];
            foreach (var s in spans)
                if (frame < s.start + s.frames) { span = s; break; }

            float local = frame - span.start;

            if (model && scene.TrySample(span.segment, "user", local, out var pose))
            {
                model.position = ground + facing * (pose.position * scale);
                model.rotation = facing * pose.rotation;
                if (cinematic)
                {
                    cinematic.SetOrigin(model.position, model.rotation);
                    cinematic.SetScale(scale);
                }
            }

            if (standUser && model)
            {
                if (span.segment == "hit")
                {
                    standUser.Pin(model.position + model.rotation * new Vector3(0.5f, 0f, 0.9f) * scale,
                        model.rotation, standScale);
                }
                else
                {
                    // The stand is parked 200 units below the ground point, out of view.
                    standUser.Pin(ground + Vector3.down * 200f, facing, standScale);
                }
            }

            PlaceRoller(span.segment, local);
        }

        private void PlaceRoller(string segment, float local)
        {
            if (!roller) return;

            bool shown = (segment == "atk" && local >= rollerAppearFrame);
            // Before the hold latches, every frame that is not shown deactivates the roller. After
            // it latches, those frames leave the roller active in its last pose.
            if (!shown && !rollerHeld)
            {
                roller.SetActive(false);
                return;
            }
            if (!shown) return;

            roller.SetActive(true);
            // The root takes the ground point, facing and cinematic scale, and the parts then take
            // scene-local transforms.
            roller.transform.SetPositionAndRotation(ground, facing);
            roller.transform.localScale = Vector3.one * scale;
            foreach (var kv in parts)
                if (scene.TrySample(segment, kv.Key, local, out var p))
                {
                    kv.Value.localPosition = p.position;
                    kv.Value.localRotation = p.rotation;
                    kv.Value.localScale = p.scale;
                }
            // Reaching local frame 380 of atk latches the hold.
            if (local >= 380f) rollerHeld = true;
        }
    }
}
