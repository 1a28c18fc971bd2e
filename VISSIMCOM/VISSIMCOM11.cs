namespace VISSIMCOM
{
    /// <summary>
    /// Wrapper for version 11. No copy of it was given; it starts the simulator through
    /// the type library's coclass (new Vissim()) like its neighbour VISSIMCOM2020, whose members it
    /// takes unchanged. (VISSIMCOM10 beside it starts version 10's class by CLSID.)
    /// </summary>
    public class VISSIMCOM11 : VISSIMCOM2020
    {
    }
}
