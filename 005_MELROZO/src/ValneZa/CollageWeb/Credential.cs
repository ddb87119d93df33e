namespace ValneZa.CollageWeb
{
    /// <summary>
    /// The web-service credential the licence key holds in its write-once memory, as the key hands
    /// it over (raw bytes).
    /// </summary>
    public static class Credential
    {
        public interface IRO
        {
        }

        public interface I : IRO
        {
        }

        public static I Create(byte[] iCredentials)
        {
            return new Concrete(iCredentials);
        }

        private class Concrete : I
        {
            private readonly byte[] mCredentials;

            public Concrete(byte[] iCredentials)
            {
                mCredentials = iCredentials;
            }
        }
    }
}
