namespace SealCheck.Utils
{
    public static class ConstantsMessages
    {
        public const string SEALEDSUCCESSFULLY = "SEALEDSUCCESSFULLY";
        public const string SEALEDSAVED = "SEALEDSAVED";
        public const string NETWORKVERIFICATION = "NETWORKVERIFICATION";
        public const string INSTRUCTIONSOPTIONS = "INSTRUCTIONSOPTIONS";
        public const string INSTRUCTIONSITEMS = "INSTRUCTIONSITEMS";
    }

    public static class ConstantPages
    {
        public const string JUNTAS = "JUNTAS";
    }

    public static class ConstantsApp
    {
        /// <summary>
        /// The preference that says whether the seal check sends through the full API or the base one.
        /// </summary>
        public const string API_VERIFY_NETWORK = "API_VERIFY_NETWORK";
        public const string VALOR_BASEAPI = "BASEAPI";
        public const string VALOR_FULLAPI = "FULLAPI";
        public const string REFERENCIA_SELLO_CONT = "SELLO_CONTENEDOR";
    }
}
