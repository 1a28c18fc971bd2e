namespace VISSIMCOM
{
    /// <summary>
    /// Wrapper for version 2025. No copy of it was given; it starts the simulator through
    /// the type library's coclass (new Vissim()) like its neighbour VISSIMCOM2024, whose members it
    /// takes unchanged. (VISSIMCOM2026 beside it starts version 2026's class by CLSID.)
    /// </summary>
    public class VISSIMCOM2025 : VISSIMCOM2024
    {
    }
}
