namespace balmy
{
    // The name-tag visibility option (SettingsManager.tagVisibilityNames), compared with the int settings.
    public static class VisibilitySetting
    {
        /// <summary>
        /// Changing a value changes what an existing int setting means.
        /// </summary>
        public const int SkirmishOnly = 0;
        public const int AlwaysVisible = 1;
    }
}
