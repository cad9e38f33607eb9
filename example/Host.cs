// The host's part, which the game and its mod loader would play: it loads the plugins, fills the game's content,
// lays a flat stage and runs the commands of README.md, printing what happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using BepInEx;
using BepInEx.Bootstrap;
using EntityStates;
using JJBAMod.Modules;
using JJBAMod.Modules.Stands;
using JJBAMod.Survivors.Dio.Components;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;

namespace ExampleHost
{
    public class Host
    {
        private readonly TextWriter output;
        /// <summary>
        /// aimPoint and aimTarget exclude each other: "aim" clears the target and "aimat" clears
        /// the point, and when both are null Tick leaves the aim direction as it was.
        /// </summary>
        private Vector3? aimPoint;
        private CharacterBody aimTarget;
        /// <summary>
        /// timeStopped holds TimeStop.Active as of the last Tick, so only changes get printed;
        /// contentLoaded makes later StartStage calls skip loading the content packs again.
        /// </summary>
        private bool timeStopped, contentLoaded;

        public CharacterBody Player { get; private set; }

        public Host(TextWriter output)
        {
            this.output = output;
            // These handlers go on static events and are not removed here, so they report every
            // body in the scene, not only the player; amounts print with at most two decimals, for
            // example "damage: Dio -> Lemur 12.5 crit".
            GlobalEventManager.onServerDamageDealt += report => Print($"damage: {Name(report.attackerBody)} -> {Name(report.victimBody)} {report.damageDealt:0.##}" +
                $"{(report.damageInfo.crit ? " crit" : "")}{Types(report.damageInfo)}");
            GlobalEventManager.onCharacterDeathGlobal += report => Print($"death: {Name(report.victimBody)}");
            HealthComponent.onCharacterHealServer += (health, amount, mask) => Print($"heal: {Name(health.body)} +{amount:0.##}");
            EntityStateMachine.onStateEntered += (machine, state) => Print($"state: {Name(machine.GetComponent<CharacterBody>())} {machine.customName} {state.GetType().Name}");
            AkSoundEngine.onPostEvent += (name, source) => Print($"sound: {name}");
        }

        /// <summary>
        /// Returns an empty string when the hit carries no modded damage types, so a plain hit's
        /// line ends at its amount or "crit".
        /// </summary>
        private static string Types(DamageInfo info)
        {
            var types = DamageAPI.GetModdedDamageTypes(info).ToList();
            return types.Count == 0 ? "" : " modded=" + string.Join(",", types);
        }

        private void Print(string line) => output.WriteLine(line);

        private static string Name(CharacterBody body) => body ? body.name : "none";

        /// <summary>
        /// The mod loader: every DLL in the folder that is built against the game is scanned for plugins, which load in
        /// dependency order; a plugin whose dependency is missing is skipped. Each plugin goes on a GameObject of its own.
        /// </summary>
        public List<PluginInfo> LoadPlugins(string folder)
        {
            // Keyed by GUID, so when two DLLs declare the same GUID, the one whose path sorts
            // later replaces the earlier entry.
            var found = new Dictionary<string, (PluginInfo info, Type type)>();
            foreach (string path in Directory.GetFiles(folder, "*.dll").OrderBy(p => p))
            {
                if (!BuiltAgainstGame(path)) continue;
                string name = AssemblyName.GetAssemblyName(path).Name;
                // An assembly already in the domain with the same simple name is reused rather
                // than loaded from the file a second time.
                Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(path);
                // Only concrete BaseUnityPlugin subclasses are considered, and those without a
                // BepInPlugin attribute are skipped.
                foreach (Type type in assembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null) continue;
                    var info = new PluginInfo { Metadata = metadata, Dependencies = type.GetCustomAttributes<BepInDependency>().ToArray(), Location = path };
                    found[metadata.GUID] = (info, type);
                }
            }

            var loaded = new List<PluginInfo>();
            var visiting = new HashSet<string>();
            // Returns true at once for a plugin already loaded, so a shared dependency loads once;
            // visiting is never cleared, so a cycle, or a plugin that already failed, returns
            // false without printing again.
            bool Load(string guid)
            {
                if (loaded.Any(p => p.Metadata.GUID == guid)) return true;
                if (!found.TryGetValue(guid, out var plugin) || !visiting.Add(guid)) return false;
                // Dependencies load first, and every BepInDependency counts as required whatever
                // its flags; the first one that cannot load stops this plugin.
                foreach (var dependency in plugin.info.Dependencies)
                    if (!Load(dependency.DependencyGUID))
                    {
                        Print($"loader: {plugin.info.Metadata.Name} skipped, missing dependency {dependency.DependencyGUID}");
                        return false;
                    }
                // The plugin is registered before AddComponent, whose Awake runs during that call,
                // so the plugin can already find its own entry in PluginInfos.
                Chainloader.PluginInfos[guid] = plugin.info;
                Print($"loader: {plugin.info.Metadata.Name} {plugin.info.Metadata.Version}");
                var manager = new GameObject(plugin.info.Metadata.Name);
                UnityEngine.Object.DontDestroyOnLoad(manager);
                plugin.info.Instance = (BaseUnityPlugin)manager.AddComponent(plugin.type);
                loaded.Add(plugin.info);
                return true;
            }
            // Sorting the GUIDs keeps the load order the same from run to run wherever
            // dependencies don't decide it.
            foreach (string guid in found.Keys.OrderBy(g => g)) Load(guid);
            return loaded;
        }

        /// <summary>
        /// True only for files whose metadata references an assembly named GameStubs; files without
        /// metadata, or with a malformed image, give false.
        /// </summary>
        private static bool BuiltAgainstGame(string path)
        {
            try
            {
                using var pe = new PEReader(File.OpenRead(path));
                if (!pe.HasMetadata) return false;
                MetadataReader md = pe.GetMetadataReader();
                return md.AssemblyReferences.Any(r => md.GetString(md.GetAssemblyReference(r).Name) == "GameStubs");
            }
            catch (BadImageFormatException) { return false; }
        }

        /// <summary>
        /// Fills the game's lists from the content pack providers once, then clears the stage and puts the player's
        /// survivor on it.
        /// </summary>
        public void StartStage()
        {
            // The flag is set after the load, so a second StartStage only clears and repopulates
            // the stage.
            if (!contentLoaded) ContentManager.LoadContentPacks();
            contentLoaded = true;
            Engine.Clear();
            aimPoint = null;
            aimTarget = null;
            // The first survivor in the catalog becomes the player.
            SurvivorDef survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault();
            if (!survivor)
            {
                Print("stage: no survivor");
                return;
            }
            Player = Spawn(survivor.bodyPrefab, "Dio", 0f, 0f, TeamIndex.Player);
            Player.isPlayerControlled = true;
            Print($"stage: {RoR2.Language.GetString(Player.baseNameToken)} spawned");
            // The body leaves its spawn state before the first command.
            Wait(0.1f);
        }

        /// <summary>
        /// Places the body one unit up at (x, z) and sets its team after instantiation, overriding
        /// whatever team the prefab carried.
        /// </summary>
        private CharacterBody Spawn(GameObject prefab, string name, float x, float z, TeamIndex team)
        {
            GameObject obj = UnityEngine.Object.Instantiate(prefab, new Vector3(x, 1f, z), Quaternion.identity);
            obj.name = name;
            CharacterBody body = obj.GetComponent<CharacterBody>();
            body.teamComponent.teamIndex = team;
            return body;
        }

        /// <summary>
        /// Matches the exact name of the first such body, or gives null; commands that then use it
        /// fail with a NullReferenceException, which Execute reports.
        /// </summary>
        public CharacterBody Find(string name) => CharacterBody.readOnlyInstancesList.FirstOrDefault(b => b.name == name);

        public void Execute(string line)
        {
            // Any run of spaces separates tokens, and a first token starting with # makes the line
            // a comment.
            string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) return;
            try
            {
                switch (a[0])
                {
                    // For example, "spawn Lemur 5 0 200 boss" gives 200 base health and boss
                    // status, while "spawn Lemur 5 0 boss" keeps the prefab's health; "boss" is
                    // matched against every token, the name included.
                    case "spawn": SpawnEnemy(a[1], F(a[2]), F(a[3]), a.Length > 4 && a[4] != "boss" ? F(a[4]) : 0f, a.Contains("boss")); break;
                    case "spawnai":
                        // The spawned body is renamed DioAI so that later commands can address it
                        // by name.
                        var master = UnityEngine.Object.Instantiate(MasterCatalog.FindMasterPrefab("TeltelixDioMonsterMaster")).GetComponent<CharacterMaster>();
                        master.teamIndex = TeamIndex.Monster;
                        master.SpawnBody(new Vector3(F(a[1]), 1f, F(a[2])), Quaternion.identity).name = "DioAI";
                        break;
                    case "aim": aimPoint = new Vector3(F(a[1]), F(a[2]), F(a[3])); aimTarget = null; break;
                    case "aimat": aimTarget = Find(a[1]); aimPoint = null; break;
                    case "select": Select(a[1], a[2]); break;
                    case "press": Press(a[1]); break;
                    case "wait": Wait(F(a[1])); break;
                    case "fire": Fire(Find(a[1])); break;
                    case "status": Status(); break;
                    default: Print($"unknown command: {a[0]}"); break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is NullReferenceException)
            {
                Print($"bad command: {line} ({e.Message})");
            }
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse the same way whatever the machine's locale.
        /// </summary>
        private static float F(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

        private void SpawnEnemy(string name, float x, float z, float health, bool boss)
        {
            CharacterBody body = Spawn(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), name, x, z, TeamIndex.Monster);
            // A plain enemy stands still: its body machine idles, and SetStateOnHurt still stuns and freezes it.
            EntityStateMachine.FindByCustomName(body.gameObject, "Body").mainStateType = new SerializableEntityStateType(typeof(Idle));
            // A health of zero or less keeps the prefab's base; RecalculateStats raises maxHealth
            // but not the current health, hence the next assignment.
            if (health > 0f) body.baseMaxHealth = health;
            body.isChampion = body.isBoss = boss;
            body.RecalculateStats();
            body.healthComponent.health = body.maxHealth;
            Print($"spawned: {name}");
        }

        /// <summary>
        /// An unknown slot name gives null, which Select then turns into a NullReferenceException.
        /// </summary>
        private GenericSkill Slot(string slot) => slot switch
        {
            "primary" => Player.skillLocator.primary,
            "secondary" => Player.skillLocator.secondary,
            "utility" => Player.skillLocator.utility,
            "special" => Player.skillLocator.special,
            "standspecial" => Player.GetComponent<ExtraSkillSlots>().standSpecial,
            "ultimate" => Player.GetComponent<ExtraSkillSlots>().skill,
            "heat" => Player.GetComponent<ExtraSkillSlots>().heatAttack,
            _ => null,
        };

        private void Select(string slot, string skillName)
        {
            GenericSkill skill = Slot(slot);
            // FirstOrDefault on these struct variants returns a default whose skillDef is null
            // when no name matches, so the check below looks at skillDef.
            var variant = skill.skillFamily.variants.FirstOrDefault(v => v.skillDef.skillName == skillName);
            if (!variant.skillDef)
            {
                Print($"select: {slot} has no {skillName}");
                return;
            }
            skill.SetBaseSkill(variant.skillDef);
            Print($"selected: {slot} {skillName}");
        }

        private void Press(string slot)
        {
            var bank = Player.inputBank;
            switch (slot)
            {
                // Tick releases all four buttons before running this action, so each press holds
                // for exactly one step.
                case "primary": Tick(() => bank.skill1.PushState(true)); break;
                case "secondary": Tick(() => bank.skill2.PushState(true)); break;
                case "utility": Tick(() => bank.skill3.PushState(true)); break;
                case "special": Tick(() => bank.skill4.PushState(true)); break;
                default:
                    // The extra slots answer the keys the core binds in its config.
                    string key = slot == "standspecial" ? "Stand Special" : slot == "ultimate" ? "Ultimate" : "Heat Attack";
                    // Binding the same section and key gives back the core's existing entry, so
                    // this reads the key it configured; KeyCode.None is used only if no such entry
                    // exists.
                    Input.PressKey(Chainloader.PluginInfos["com.teltelix.JJBACore"].Instance.Config.Bind("Keys", key, KeyCode.None, "").Value);
                    Tick(null);
                    break;
            }
        }

        /// <summary>
        /// Runs sixty steps per simulated second: "wait 0.5" runs 30 ticks, and anything under
        /// 1/120 of a second runs none.
        /// </summary>
        public void Wait(float seconds)
        {
            for (int i = Mathf.RoundToInt(seconds * 60f); i > 0; i--) Tick(null);
        }

        /// <summary>
        /// Each step releases the buttons, applies this step's input, re-aims at the aim target's
        /// current position, advances the engine and then reports any change in time stop.
        /// </summary>
        private void Tick(Action input)
        {
            if (Player)
            {
                var bank = Player.inputBank;
                bank.skill1.PushState(false);
                bank.skill2.PushState(false);
                bank.skill3.PushState(false);
                bank.skill4.PushState(false);
                input?.Invoke();
                Vector3? point = aimTarget ? aimTarget.corePosition : aimPoint;
                // Skipped when the point equals the aim origin, which would give a zero direction.
                if (point.HasValue && point.Value != bank.aimOrigin) bank.aimDirection = (point.Value - bank.aimOrigin).normalized;
            }
            Engine.Tick();
            if (timeStopped != TimeStop.Active)
            {
                timeStopped = TimeStop.Active;
                Print(timeStopped ? "time stop: begin" : "time stop: end");
            }
        }

        private void Fire(CharacterBody enemy)
        {
            // Points from the enemy toward the player; the shot starts one unit along it, is owned
            // by the enemy and deals the enemy's damage.
            Vector3 direction = (Player.corePosition - enemy.corePosition).normalized;
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/FMJ"),
                position = enemy.corePosition + direction,
                rotation = Quaternion.LookRotation(direction),
                owner = enemy.gameObject,
                damage = enemy.damage,
            });
            Print($"fired: {enemy.name}");
        }

        /// <summary>
        /// Prints one line per body with its position, health and each state machine's current
        /// state, plus a meter line for bodies with a StandUser.
        /// </summary>
        private void Status()
        {
            foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
            {
                Vector3 p = body.footPosition;
                // A machine with no state prints as an empty value after its name.
                string machines = string.Join(" ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName}={m.state?.GetType().Name}"));
                Print($"status: {body.name} at ({p.x:0.##}, {p.y:0.##}, {p.z:0.##}) health {body.healthComponent.health:0.##}/{body.maxHealth:0.##} {machines}");
                StandUser stand = body.GetComponent<StandUser>();
                if (stand) Print($"status: {body.name} stand meter {stand.gauge:0.##}/{stand.MaxGauge:0.##}{(stand.IsManifested ? " out" : "")}{(stand.Broken ? " broken" : "")}");
            }
            Print($"status: time {(TimeStop.Active ? "stopped" : "moving")}");
        }
    }
}
