/*
 * Holds the display texts of the report filter operators in one shared array. The first six are
 * literal comparison symbols and the rest are read from Strings members. A static readonly
 * initializer reads them once, when the class is first used, so the array keeps those texts
 * afterwards.
 */
using RestExcelAddIn.RESTParsers;
using RestExcelAddIn.RESTXsd;


namespace RestExcelAddIn
{
    public static class JalvodexTypes
    {
        /// <summary>
        /// Тексти пошукових операторів
        /// </summary>
        public static readonly string[] FILTER_OPER_TEXTS = new string[] { "=", "<>", "<", "<=", ">", ">=",
            Strings.SrspSTARP, Strings.SrspSAKASAR, Strings.SrspPECSABLONA, Strings.SrspSODIEN, Strings.SrspPEDEJAS,
            Strings.SrspNAKOSAS, Strings.SrspIRTUKSS, Strings.SrspNAVTUKSS, Strings.SrspPIEDER,
            Strings.SrspNAVPECSABLONA, Strings.SrspNEPIEDER, Strings.SrspNESAKASAR, Strings.SrspBEIDZASAR, Strings.SrspSATUR,
            Strings.SrspPEC, Strings.SrspIEKLAUJ, Strings.SrspPIRMS, Strings.SrspPECSABLONACAI, Strings.SrspNAVPECSABLONACAI};

    }
}
