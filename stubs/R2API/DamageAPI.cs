// Stand-in for R2API's DamageAPI: modded damage types reserved, kept per attack and carried to the DamageInfo it deals.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2;

namespace R2API
{
    public static class DamageAPI
    {
        public struct ModdedDamageType
        {
            internal int index;
            public override string ToString() => "ModdedDamageType" + index;
        }

        private static int reserved;
        private static readonly ConditionalWeakTable<object, List<ModdedDamageType>> types = new();

        public static ModdedDamageType ReserveDamageType() => new ModdedDamageType { index = ++reserved };

        public static void AddModdedDamageType(this OverlapAttack attack, ModdedDamageType type) => Add(attack, type);
        public static void AddModdedDamageType(this BlastAttack attack, ModdedDamageType type) => Add(attack, type);
        public static void AddModdedDamageType(this DamageInfo info, ModdedDamageType type) => Add(info, type);

        public static bool HasModdedDamageType(this DamageInfo info, ModdedDamageType type) =>
            info != null && types.TryGetValue(info, out var list) && list.Contains(type);

        // Host hook: the modded types a DamageInfo carries.
        public static IEnumerable<ModdedDamageType> GetModdedDamageTypes(DamageInfo info) =>
            info != null && types.TryGetValue(info, out var list) ? list.ToArray() : new ModdedDamageType[0];

        internal static void CopyModdedDamageTypes(object from, DamageInfo to)
        {
            if (from != null && types.TryGetValue(from, out var list))
                foreach (var type in list) Add(to, type);
        }

        private static void Add(object holder, ModdedDamageType type)
        {
            var list = types.GetOrCreateValue(holder);
            if (type.index > 0 && !list.Contains(type)) list.Add(type);
        }
    }
}
