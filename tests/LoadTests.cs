/*
 * Checks how the plugins load: a full load must register Dio's survivor, his display name, every
 * skill family in a fixed order and an AI master driving the same body. A bundle lacking Dio, or a
 * folder lacking the core plugin, must leave the stage with no survivor and print the matching
 * loader message. The last two tests build their own plugin folder and run the program on it with
 * console input, then search its output.
 */
using System;
using System.IO;
using System.Linq;
using JJBAMod.Modules;
using RoR2;
using RoR2.CharacterAI;
using UnityEngine;
using Xunit;

namespace JJBADio.Tests
{
    public class LoadTests : HostTest
    {
        [Fact]
        public void DioLoadsWithHisSkillsTokensAndMonsterMaster()
        {
            // Order matters: the core plugin must come before the Dio plugin that depends on it.
            Assert.Equal(new[] { "com.teltelix.JJBACore", "com.teltelix.JJBADio" }, loaded.Select(p => p.Metadata.GUID));

            SurvivorDef survivor = Assert.Single(SurvivorCatalog.allSurvivorDefs);
            Assert.Equal("TeltelixDioBody", survivor.bodyPrefab.name);
            Assert.Equal("Dio Brando", RoR2.Language.GetString(survivor.displayNameToken));

            SkillLocator skills = survivor.bodyPrefab.GetComponent<SkillLocator>();
            ExtraSkillSlots extra = survivor.bodyPrefab.GetComponent<ExtraSkillSlots>();
            // Lists a slot's variant skill names in family order, so each assertion below fixes
            // the order as well as the set.
            string[] Variants(GenericSkill slot) => slot.skillFamily.variants.Select(v => v.skillDef.skillName).ToArray();
            Assert.Equal(new[] { "DioTheWorld", "DioVampireStrikes" }, Variants(skills.primary));
            Assert.Equal(new[] { "DioKnifeThrow", "DioStingyEyes" }, Variants(skills.secondary));
            Assert.Equal(new[] { "DioTimeSkip", "DioBehindYou" }, Variants(skills.utility));
            Assert.Equal(new[] { "DioMudaRush", "DioMudaFinisher" }, Variants(skills.special));
            Assert.Equal(new[] { "DioBloodDrain", "DioVaporizationFreezing" }, Variants(extra.standSpecial));
            Assert.Equal(new[] { "DioTimeStop", "DioWryyyDive" }, Variants(extra.skill));
            Assert.Equal(new[] { "DioRoadRoller" }, Variants(extra.heatAttack));

            GameObject master = MasterCatalog.FindMasterPrefab("TeltelixDioMonsterMaster");
            Assert.Equal(survivor.bodyPrefab, master.GetComponent<CharacterMaster>().bodyPrefab);
            // The drivers are compared in component order, so reordering them on the master fails
            // the test.
            Assert.Equal(new[] { "Use Secondary First Bomb", "Use Utility Bomb Dash", "Use Special Sheer Heart Attack", "Use Primary Swing", "Chase" },
                master.GetComponents<AISkillDriver>().Select(d => d.customName));
        }

        private static string PluginFolder(params string[] files)
        {
            // Each call makes a new, uniquely named directory under the system temp folder, then
            // copies each named file into it from the test output directory.
            string folder = Directory.CreateTempSubdirectory("jjbadio").FullName;
            foreach (string file in files) File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            return folder;
        }

        [Fact]
        public void BundleWithoutDioWarnsAndSkipsHim()
        {
            string folder = PluginFolder("JJBACore.dll", "JJBADio.dll", "JJBADio.bnk");
            // Overwrites the bundle with a text file naming only a texture, so loading finds no
            // Dio in it and must warn instead of throwing.
            File.WriteAllText(Path.Combine(folder, "jjbadio"), "=== Texture2D texDioIcon\n");
            string output = RunProgram(folder, "status\n");
            Assert.Contains("the asset bundle has no dio in it yet, skipping him", output);
            Assert.Contains("stage: no survivor", output);
            Assert.DoesNotContain("Exception", output);
        }

        [Fact]
        public void PluginWithMissingDependencyIsNotLoaded()
        {
            string output = RunProgram(PluginFolder("JJBADio.dll", "jjbadio", "JJBADio.bnk"), "");
            Assert.Contains("loader: JJBADio skipped, missing dependency com.teltelix.JJBACore", output);
            Assert.DoesNotContain("loader: JJBADio 1.0.0", output);
            Assert.Contains("stage: no survivor", output);
        }
    }
}
