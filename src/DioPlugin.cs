/*
 * Plugin entry point that, on load, registers its own folder for asset bundles and its sound bank,
 * then builds the Dio survivor.
 */
using BepInEx;
using R2API.Utils;

namespace JJBAMod.Survivors.Dio
{
    [BepInDependency("com.teltelix.JJBACore")]
    [BepInPlugin("com.teltelix.JJBADio", "JJBADio", "1.0.0")]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    public class DioPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Info.Location is the plugin's DLL path, so the bundles and JJBADio.bnk are looked up
            // in the folder beside it.
            var bundlePath = System.IO.Path.GetDirectoryName(Info.Location);
            JJBAMod.Modules.Asset.AddBundleFolder(bundlePath);
            JJBAMod.Modules.SoundBanks.Add(bundlePath, "JJBADio.bnk");

            JJBAPlugin.Safely(() => new DioSurvivor().Initialize());
        }
    }
}
