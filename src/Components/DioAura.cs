/*
 * Drives a gold glow around the character from three inputs. A running time stop or an active
 * surge aims the glow at full strength, a manifested stand aims it at 0.55, and otherwise it aims
 * at zero. Start builds a world-space particle emitter and, when the aura texture exists, three
 * looping flipbook sheets. Update eases one strength value toward the target and uses it for the
 * mote emission rate and for the sheets' visibility, scale and alpha. Other code, such as
 * TimeSkip, calls Surge to force the full glow for some seconds.
 */
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using RoR2;
using UnityEngine;

namespace JJBAMod.Survivors.Dio.Components
{
    // Dio's gold presence.
    public class DioAura : MonoBehaviour
    {
        private CharacterBody body;
        private StandUser standUser;
        private TimeStop timeStop;
        private ParticleSystem motes;
        private GameObject sheets;
        private SpriteFlipbook[] flipbooks;
        /// <summary>
        /// Seconds of forced full glow left; Update counts it down to zero.
        /// </summary>
        private float surge;
        /// <summary>
        /// Current glow level from 0 to 1, eased toward the target at 3 per second.
        /// </summary>
        private float strength;

        public static void Surge(GameObject owner, float seconds)
        {
            var aura = owner ? owner.GetComponent<DioAura>() : null;
            // Max keeps the longer of the current and the requested surge. A missing owner or aura
            // is ignored.
            if (aura) aura.surge = Mathf.Max(aura.surge, seconds);
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            standUser = GetComponent<StandUser>();
            timeStop = GetComponent<TimeStop>();
        }

        private void Start()
        {
            MakeMotes();
            MakeSheets();
        }

        private void MakeMotes()
        {
            var go = new GameObject("DioAuraMotes");
            go.transform.SetParent(transform, false);
            motes = FX.Particles(go, "Motes", FX.Spark, FX.Facing.Camera);

            var main = motes.main;
            main.loop = true;
            // World simulation leaves emitted motes behind as the character moves, so they do not
            // travel with it.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            FX.Life(motes, 0.5f, 0.9f, 0.05f, 0.11f, 1.5f, 3.5f);
            FX.Circle(motes, 0.8f, 0.4f);

            var shape = motes.shape;
            shape.randomDirectionAmount = 0f;
            shape.arc = 360f;

            var velocity = motes.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = 0f;
            velocity.y = 3f;
            velocity.z = 0f;

            FX.Colors(motes, new Color(1f, 0.95f, 0.65f, 0.9f), new Color(1f, 0.7f, 0.1f, 0f), 0.05f);
            motes.Play();
        }

        private void MakeSheets()
        {
            if (!DioAssets.auraTexture) return;

            sheets = new GameObject("DioAuraSheets");
            sheets.transform.SetParent(transform, false);

            flipbooks = new SpriteFlipbook[3];
            for (int i = 0; i < flipbooks.Length; i++)
            {
                var sheet = new GameObject("Sheet" + i);
                // The sheet stays inactive while its flipbook is added and its fields are set, so
                // the flipbook is first enabled already configured.
                sheet.SetActive(false);
                sheet.transform.SetParent(sheets.transform, false);
                // This spreads the three sheets along x at -0.4, 0 and 0.4, and nudges the middle
                // one back slightly.
                sheet.transform.localPosition = new Vector3((i - 1) * 0.4f, 0f, i == 1 ? -0.05f : 0f);
                var flipbook = sheet.AddComponent<SpriteFlipbook>();
                flipbook.texture = DioAssets.auraTexture;
                flipbook.columns = 8;
                flipbook.rows = 4;
                flipbook.framesPerSecond = 18f;
                flipbook.loop = true;
                flipbook.randomStart = true;
                flipbook.size = 3.4f;
                // The sheets start fully transparent; Update sets their alpha from strength.
                flipbook.color = new Color(1f, 0.78f, 0.2f, 0f);
                sheet.SetActive(true);
                flipbooks[i] = flipbook;
            }

            // The group starts hidden, and Update shows it only while the glow is visible.
            sheets.SetActive(false);
        }

        private void Update()
        {
            if (!body) return;
            surge = Mathf.Max(0f, surge - Time.deltaTime);

            bool frozen = timeStop && timeStop.Running;
            bool stand = standUser && standUser.IsManifested;
            // A surge or a frozen world gives 1. Otherwise a manifested stand gives 0.55, and
            // anything else gives 0.
            float target = surge > 0f || frozen ? 1f : stand ? 0.55f : 0f;
            // Moving from 0 toward 1 at 60 fps, strength rises by 0.05 per frame and reaches full
            // in about 0.33 s.
            strength = Mathf.MoveTowards(strength, target, 3f * Time.deltaTime);

            var feet = body.footPosition;
            if (motes)
            {
                motes.transform.position = feet;
                var emission = motes.emission;
                // The rate runs from 5 motes per second at rest to 35 at full strength, so a faint
                // trickle always shows.
                emission.rateOverTime = 5f + 30f * strength;
            }

            if (sheets)
            {
                // The sheets hide when the glow is negligible, or when the model is missing or
                // inactive in the hierarchy.
                bool show = strength > 0.01f
                    && body.modelLocator && body.modelLocator.modelTransform
                    && body.modelLocator.modelTransform.gameObject.activeInHierarchy;
                if (sheets.activeSelf != show) sheets.SetActive(show);
                if (show)
                {
                    sheets.transform.position = feet + Vector3.up * 1.5f;
                    // Scale grows from 0.85 to 1.2 and alpha from 0 to 0.6 with strength. At the
                    // stand's 0.55 these are about 1.04 and 0.33.
                    sheets.transform.localScale = Vector3.one * (0.85f + 0.35f * strength);
                    foreach (var flipbook in flipbooks)
                        flipbook.color = new Color(1f, 0.78f, 0.2f, 0.6f * strength);
                }
            }
        }

        private void OnDestroy()
        {
            // The motes sit on the child object made in MakeMotes, so that whole object is
            // destroyed.
            if (motes) Destroy(motes.transform.parent.gameObject);
            if (sheets) Destroy(sheets);
        }
    }
}
