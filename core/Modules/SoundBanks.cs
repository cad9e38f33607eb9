namespace JJBAMod.Modules
{
    public static class SoundBanks
    {
        // Makes the folder a Wwise base path and loads the bank from it; a bank that fails to
        // load is logged and the plugin carries on silent.
        public static bool Add(string folder, string bankFileName)
        {
            AkSoundEngine.AddBasePath(folder);
            AKRESULT result = AkSoundEngine.LoadBank(bankFileName, out uint _);
            if (result != AKRESULT.AK_Success)
                Log.Warning($"sound bank {bankFileName} did not load from {folder}: {result}");
            return result == AKRESULT.AK_Success;
        }
    }
}
