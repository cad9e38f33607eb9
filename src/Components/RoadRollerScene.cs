/*
 * Holds keyframed transforms parsed from a text asset, grouped by segment name and then part name,
 * one pose per line in file order. TrySample treats a list index as a frame number and blends the
 * two neighbouring poses for fractional frames. RoadRollerPlacer uses this to drive its model and
 * roller parts.
 */
using System.Collections.Generic;
using System.Globalization;
using RoR2;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    public class RoadRollerScene
    {
        public struct Pose
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;

            public static Pose Lerp(Pose a, Pose b, float t) => new Pose
            {
                position = Vector3.Lerp(a.position, b.position, t),
                rotation = Quaternion.Slerp(a.rotation, b.rotation, t),
                scale = Vector3.Lerp(a.scale, b.scale, t),
            };
        }

        /// <summary>
        /// Maps segment to part to poses, where the list index is the frame.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, List<Pose>>> segments =
            new Dictionary<string, Dictionary<string, List<Pose>>>();

        public static RoadRollerScene Load(TextAsset asset)
        {
            if (!asset) return null;
            var scene = new RoadRollerScene();
            var inv = CultureInfo.InvariantCulture;

            foreach (var raw in asset.text.Split('\n'))
            {
                // Space-separated columns are read as follows: 0 is the segment, 2 the part, 3 to
                // 5 the position and 6 to 9 a quaternion x y z w. Columns 10 to 12, when present,
                // give the scale, and column 1 is not read. Lines with fewer than 10 cells, blank
                // ones included, are skipped.
                var cells = raw.Trim().Split(' ');
                if (cells.Length < 10) continue;
                // Invariant culture parses decimals with a dot under any locale. A malformed
                // number throws out of Load.
                float F(int i) => float.Parse(cells[i], inv);

                var pose = new Pose
                {
                    position = new Vector3(F(3), F(4), F(5)),
                    rotation = new Quaternion(F(6), F(7), F(8), F(9)),
                    scale = cells.Length >= 13 ? new Vector3(F(10), F(11), F(12)) : Vector3.one,
                };
                if (!scene.segments.TryGetValue(cells[0], out var parts))
                    scene.segments[cells[0]] = parts = new Dictionary<string, List<Pose>>();
                if (!parts.TryGetValue(cells[2], out var poses))
                    parts[cells[2]] = poses = new List<Pose>();
                // Frames are appended in file order, so each part's lines must be listed in frame
                // sequence.
                poses.Add(pose);
            }
            return scene;
        }

        public bool Has(string segment, string part) =>
            segments.TryGetValue(segment, out var parts) && parts.ContainsKey(part);

        public bool TrySample(string segment, string part, float frame, out Pose pose)
        {
            pose = default;
            if (!segments.TryGetValue(segment, out var parts)
                || !parts.TryGetValue(part, out var poses) || poses.Count == 0)
                return false;

            // With 10 poses, frame 3.25 gives lo 3, hi 4 and a 0.25 blend toward pose 4. Frame 12
            // clamps to 9 and returns pose 9, and any negative frame returns pose 0.
            frame = Mathf.Clamp(frame, 0f, poses.Count - 1);
            int lo = Mathf.FloorToInt(frame);
            int hi = Mathf.Min(lo + 1, poses.Count - 1);
            pose = Pose.Lerp(poses[lo], poses[hi], frame - lo);
            return true;
        }
    }
}
