using System;
using BepInEx;
using JJBAMod.Modules;
using RoR2.ContentManagement;

namespace JJBAMod
{
    // The shared core every JJBA character plugin depends on: it owns the content pack the
    // characters' bodies, skills and effects are registered into, and the shared tokens and keys.
    [BepInPlugin("com.teltelix.JJBACore", "JJBACore", "1.0.0")]
    public class JJBAPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Log.source = Logger;
            ExtraSkills.BindKeys(Config);

            // The game asks for the pack once every plugin has woken, so content added by the
            // character plugins after this point still makes it in.
            ContentManager.collectContentPackProviders += add => add(new ContentPacks());

            Safely(SharedEffects.Init);
            Language.Add("KEYWORD_JJBA_STAND",
                "<style=cKeywordName>Stand</style><style=cSub>Spends the <style=cIsUtility>stand meter</style>. " +
                "While the stand is out it takes <style=cIsHealing>half the damage</style> aimed at its user from the meter. " +
                "If the meter runs dry the stand <style=cDeath>breaks</style> and can't be used until the meter has refilled.</style>");
        }

        // Runs the action and logs whatever it throws, so one broken character can't take down
        // the plugin that is loading it.
        public static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }
    }
}
