using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JJBAMod.Modules.Stands
{
    // The camera of a stand cutscene: it follows a recorded track, placed at an origin and scale
    // that can move with the scene, and carries the title, tint and screen flash shown over it.
    public class StandCinematic : MonoBehaviour
    {
        public const float FramesPerSecond = 30f;

        // Camera keys by segment name, each segment's frames counted from its own start.
        public class Track
        {
            public struct Key
            {
                public float frame;
                public Vector3 position;
                public Quaternion rotation;
                public float fieldOfView;
            }

            public readonly Dictionary<string, List<Key>> segments = new Dictionary<string, List<Key>>();

            // The camera at a frame of a segment, between its two nearest keys.
            public bool TrySample(string segment, float frame, out Key key)
            {
                key = default;
                if (segment == null || !segments.TryGetValue(segment, out List<Key> keys) || keys.Count == 0) return false;
                int next = keys.FindIndex(k => k.frame > frame);
                if (next <= 0)
                {
                    key = keys[next < 0 ? keys.Count - 1 : 0];
                    return true;
                }
                Key a = keys[next - 1], b = keys[next];
                float t = (frame - a.frame) / (b.frame - a.frame);
                key.frame = frame;
                key.position = Vector3.Lerp(a.position, b.position, t);
                key.rotation = Quaternion.Slerp(a.rotation, b.rotation, t);
                key.fieldOfView = Mathf.Lerp(a.fieldOfView, b.fieldOfView, t);
                return true;
            }
        }

        // Reads lines of "segment frame px py pz rx ry rz fov" (rotation in euler degrees);
        // blank lines and lines starting with # are skipped. No asset gives no track.
        public static Track LoadTrack(TextAsset asset)
        {
            if (!asset) return null;
            Track track = new Track();
            foreach (string raw in asset.text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                string[] cells = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                float[] v = new float[8];
                bool ok = cells.Length >= 9;
                for (int i = 0; ok && i < 8; i++)
                    ok = float.TryParse(cells[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
                if (!ok)
                {
                    Log.Warning($"{asset.name}: bad camera line \"{line}\"");
                    continue;
                }
                if (!track.segments.TryGetValue(cells[0], out List<Track.Key> keys))
                    track.segments[cells[0]] = keys = new List<Track.Key>();
                keys.Add(new Track.Key
                {
                    frame = v[0],
                    position = new Vector3(v[1], v[2], v[3]),
                    rotation = Quaternion.Euler(v[4], v[5], v[6]),
                    fieldOfView = v[7],
                });
            }
            foreach (List<Track.Key> keys in track.segments.Values)
                keys.Sort((a, b) => a.frame.CompareTo(b.frame));
            return track;
        }

        public Track track;
        public string segment;
        public float frame;

        public Vector3 origin;
        public Quaternion originRotation = Quaternion.identity;
        public float scale = 1f;

        public Vector3 cameraPosition;
        public Quaternion cameraRotation = Quaternion.identity;
        public float fieldOfView = 60f;

        public string titleToken;
        public Color titleColor = Color.white;
        public Color tintColor = Color.clear;
        public Color flashColor = Color.clear;

        public void SetOrigin(Vector3 position, Quaternion rotation)
        {
            origin = position;
            originRotation = rotation;
        }

        public void SetScale(float scale) => this.scale = scale;

        // Fills the screen with the colour, fading out over half a second.
        public void Flash(Color color) => flashColor = color;

        private void LateUpdate()
        {
            flashColor.a = Mathf.MoveTowards(flashColor.a, 0f, 2f * Time.deltaTime);
            if (track != null && track.TrySample(segment, frame, out Track.Key key))
            {
                cameraPosition = origin + originRotation * (key.position * scale);
                cameraRotation = originRotation * key.rotation;
                fieldOfView = key.fieldOfView;
            }
        }
    }
}
