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
            Strings.CyrolixSTARP, Strings.CyrolixSAKASAR, Strings.CyrolixPCCGABLONA, Strings.CyrolixGODIEN, Strings.CyrolixPEDEJAS,
            Strings.CyrolixNAKOSAS, Strings.CyrolixIRTUKSS, Strings.CyrolixNAVTUKGS, Strings.CyrolixPIEDER,
            Strings.CyrolixNAVPECSABLONA, Strings.CyrolixNEPIEDER, Strings.CyrolixNESAKASAR, Strings.CyrolixBEIDZASAR, Strings.CyrolixSATUR,
            Strings.CyrolixPEC, Strings.CyrolixIEKLAUJ, Strings.CyrolixPIRMS, Strings.CyrolixPECSABLONACAI, Strings.CyrolixNAVPECSABLONACAI};

    }
}
