namespace Guardian
{
    /// <summary>
    /// Values of the storage threads' ThreadComplete byte: 0 while running, then success or failure.
    /// </summary>
    public static class ThreadStateComplete
    {
        public const byte Running = 0;
        public const byte Complete = 1;
        public const byte Error = 2;
    }
}
