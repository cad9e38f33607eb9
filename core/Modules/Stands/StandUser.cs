using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace JJBAMod.Modules.Stands
{
    // The stand and its meter. The stand comes out for its user's actions and stays a while after
    // the last one; while it is out it takes half the damage aimed at its user from the meter.
    // A meter run dry breaks the stand, and it can't be used until the meter has refilled.
    [DefaultExecutionOrder(-10)]
    public class StandUser : MonoBehaviour, IOnIncomingDamageServerReceiver
    {
        // Seconds the stand stays out after its last action.
        public static float lingerTime = 3f;
        // Meter refilled per second while the stand is away.
        public static float refillRate = 5f;

        public StandDefinition definition;
        public string standName = "Stand";
        public float gauge;

        private enum Mode { Targeted, Directed }

        private CharacterBody body;
        private CharacterDirection characterDirection;
        private GameObject stand;
        private Transform model;
        private Animator animator;
        private HitBoxGroup group;
        private bool broken, pinned;
        // The stand's own clock, advanced each fixed step like a state's fixedAge.
        private float clock, actionStart, actionEnd, arriveTime, outUntil;
        private Mode mode;
        private HurtBox target;
        private Vector3 actionFrom, actionGoal, actionOffset, actionFacing, pinPosition;
        private Quaternion pinRotation;
        private float pinScale;

        private StandDefinition Definition => definition ?? (definition = new StandDefinition());
        private bool Acting => clock < actionEnd;

        public float MaxGauge => Definition.maxGauge;
        public bool Broken => broken;
        public bool IsManifested => pinned || clock < outUntil;
        public GameObject StandObject { get { EnsureStand(); return stand; } }
        public HitBoxGroup hitBoxGroup { get { EnsureStand(); return group; } }
        // The middle of the stand's hit box: where its blows land.
        public Vector3 ActionPoint => stand ? stand.transform.TransformPoint(Definition.hitboxCenter) : transform.position;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            characterDirection = GetComponent<CharacterDirection>();
        }

        public bool CanUseStand(float cost) => !broken && gauge >= cost;

        // Brings the stand out and pays the cost; the server keeps the meter.
        public void UseStand(float cost)
        {
            EnsureStand();
            outUntil = Mathf.Max(outUntil, clock + (broken ? 0f : lingerTime));
            if (!NetworkServer.active || cost <= 0f) return;
            gauge = Mathf.Max(0f, gauge - cost);
            if (gauge <= 0f) Break(false);
        }

        public void Restore(float amount)
        {
            if (!NetworkServer.active) return;
            gauge = Mathf.Min(MaxGauge, gauge + amount);
            if (broken && gauge >= MaxGauge) broken = false;
        }

        // The stand flies to the target, arriving arriveTime seconds from now, and acts on it until duration.
        public void BeginTargetedAction(HurtBox target, float duration, float arriveTime)
        {
            if (!target)
            {
                BeginAction(Forward(), Definition.standoffFromTarget, duration);
                return;
            }
            StartAction(duration, arriveTime);
            mode = Mode.Targeted;
            this.target = target;
        }

        // The stand acts distance metres from its user along direction for duration seconds.
        public void BeginAction(Vector3 direction, float distance, float duration)
        {
            Vector3 along = direction.sqrMagnitude > 0.0001f ? direction.normalized : Forward();
            BeginHold(along * distance, Flat(along, Forward()), duration);
        }

        // The stand stands at offset from its user, facing facing, for duration seconds.
        internal void BeginHold(Vector3 offset, Vector3 facing, float duration)
        {
            StartAction(duration, Mathf.Min(0.1f, duration));
            mode = Mode.Directed;
            target = null;
            actionOffset = offset;
            actionFacing = facing;
        }

        private void StartAction(float duration, float arrive)
        {
            EnsureStand();
            actionStart = clock;
            actionEnd = clock + Mathf.Max(0f, duration);
            arriveTime = Mathf.Max(0f, arrive);
            actionFrom = actionGoal = stand.transform.position;
            outUntil = Mathf.Max(outUntil, actionEnd + (broken ? 0f : lingerTime));
        }

        // Sends the stand back beside its user before its action is over.
        public void EndAction()
        {
            if (!Acting) return;
            actionEnd = clock;
            outUntil = clock + (broken ? 0f : lingerTime);
        }

        public void PlayStandAnimation(string stateName, float crossfade = 0f)
        {
            EnsureStand();
            if (!animator) return;
            if (crossfade > 0f) animator.CrossFadeInFixedTime(stateName, crossfade);
            else animator.Play(stateName);
        }

        // Holds the stand at this pose, out, until Unpin.
        public void Pin(Vector3 position, Quaternion rotation, float scale)
        {
            EnsureStand();
            pinned = true;
            pinPosition = position;
            pinRotation = rotation;
            pinScale = scale;
            Place();
        }

        public void Unpin()
        {
            if (!pinned) return;
            pinned = false;
            outUntil = Mathf.Max(outUntil, clock + (broken ? 0f : lingerTime));
            Place();
        }

        // While the stand is out it takes half of each hit from the meter, as far as the meter goes.
        public void OnIncomingDamageServer(DamageInfo damageInfo)
        {
            if (!IsManifested || broken || damageInfo.rejected || damageInfo.damage <= 0f) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility)) return;
            float taken = Mathf.Min(damageInfo.damage * 0.5f, gauge);
            gauge -= taken;
            damageInfo.damage -= taken;
            if (gauge <= 0f) Break(true);
        }

        // A broken stand leaves: at once when hit, or after the action that spent the meter.
        private void Break(bool now)
        {
            broken = true;
            gauge = 0f;
            if (now) actionEnd = Mathf.Min(actionEnd, clock);
            outUntil = Mathf.Min(outUntil, Mathf.Max(clock, actionEnd));
        }

        private void FixedUpdate()
        {
            clock += Time.fixedDeltaTime;
            if (NetworkServer.active && !IsManifested && gauge < MaxGauge)
            {
                gauge = Mathf.Min(MaxGauge, gauge + refillRate * Time.fixedDeltaTime);
                if (broken && gauge >= MaxGauge) broken = false;
            }
            Place();
        }

        private void OnDestroy()
        {
            if (stand) Destroy(stand);
        }

        private void EnsureStand()
        {
            if (stand) return;
            StandDefinition def = Definition;
            stand = new GameObject(standName);
            stand.AddComponent<AkGameObj>();
            if (def.standModelPrefab)
            {
                model = Instantiate(def.standModelPrefab, stand.transform).transform;
                model.localPosition = Vector3.zero;
                model.localRotation = Quaternion.identity;
                animator = model.GetComponentInChildren<Animator>();
            }

            GameObject box = new GameObject("Hitbox");
            box.transform.SetParent(stand.transform, false);
            box.transform.localPosition = def.hitboxCenter;
            box.transform.localScale = def.hitboxSize;
            group = stand.AddComponent<HitBoxGroup>();
            group.groupName = "Stand";
            group.hitBoxes = new[] { box.AddComponent<HitBox>() };
            Place();
        }

        // Puts the stand where it belongs this step: pinned, acting, or idle beside its user.
        private void Place()
        {
            if (!stand) return;
            bool shown = IsManifested;
            if (model && model.gameObject.activeSelf != shown) model.gameObject.SetActive(shown);

            Transform t = stand.transform;
            if (pinned)
            {
                t.SetPositionAndRotation(pinPosition, pinRotation);
                SetScale(pinScale);
                return;
            }

            Vector3 core = body ? body.corePosition : transform.position;
            Vector3 forward = Forward();
            if (!Acting)
            {
                Quaternion facing = Quaternion.LookRotation(forward);
                t.SetPositionAndRotation(core + facing * Definition.standOffset, facing);
                SetScale(Definition.modelScale);
                return;
            }

            Vector3 look = actionFacing;
            if (mode == Mode.Directed)
            {
                actionGoal = core + actionOffset;
            }
            else if (target && target.healthComponent && target.healthComponent.alive)
            {
                Vector3 at = target.transform.position;
                look = actionFacing = Flat(at - core, forward);
                actionGoal = at - look * Definition.standoffFromTarget;
            }
            float k = arriveTime > 0f ? Mathf.Clamp01((clock - actionStart) / arriveTime) : 1f;
            t.SetPositionAndRotation(Vector3.Lerp(actionFrom, actionGoal, k), Quaternion.LookRotation(Flat(look, forward)));
            SetScale(Definition.actionModelScale);
        }

        private void SetScale(float scale)
        {
            if (model) model.localScale = Vector3.one * scale;
        }

        private Vector3 Forward() => Flat(characterDirection ? characterDirection.forward : transform.forward, Vector3.forward);

        private static Vector3 Flat(Vector3 v, Vector3 fallback)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.0001f ? v.normalized : fallback;
        }
    }
}
