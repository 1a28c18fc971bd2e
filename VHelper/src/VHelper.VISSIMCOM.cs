/*
 * Maps a class identifier string to one of the VISSIMCOM wrapper classes and returns it as
 * IVISSIMCOM, so callers can drive the simulator through one interface whichever wrapper they get.
 */
using VISSIMCOM;

internal static class VissimComFactory
{
    /// <summary>
    /// Tests fixed prefixes one after another and creates the wrapper for the first match. All
    /// prefixes have the same length and differ, so at most one can match and the order of the
    /// tests does not change the result. An identifier matching none yields null, so callers must
    /// check the result before use, and a null classId throws NullReferenceException at the first
    /// StartsWith call.
    /// </summary>
    internal static IVISSIMCOM CreateVissimCom(string classId)
    {
        // Only the leading characters are compared and the rest of the identifier is ignored.
        // StartsWith(string) uses a case-sensitive current-culture comparison, so an identifier
        // written in lower-case hex does not match these upper-case prefixes.
        bool isVersion8 = classId.StartsWith("{525C407B");
        IVISSIMCOM result;
        if (isVersion8)
        {
            result = new VISSIMCOM.VISSIMCOM8();
        }
        else
        {
            bool isVersion9 = classId.StartsWith("{C7813577");
            if (isVersion9)
            {
                result = new VISSIMCOM.VISSIMCOM9();
            }
            else
            {
                bool isVersion10 = classId.StartsWith("{525C407C");
                if (isVersion10)
                {
                    result = new VISSIMCOM.VISSIMCOM10();
                }
                else
                {
                    bool isVersion11 = classId.StartsWith("{525C4079");
                    if (isVersion11)
                    {
                        result = new VISSIMCOM.VISSIMCOM11();
                    }
                    else
                    {
                        bool isVersion2020 = classId.StartsWith("{525C407D");
                        if (isVersion2020)
                        {
                            result = new VISSIMCOM.VISSIMCOM2020();
                        }
                        else
                        {
                            bool isVersion2021 = classId.StartsWith("{F2E02FC6");
                            if (isVersion2021)
                            {
                                result = new VISSIMCOM.VISSIMCOM2021();
                            }
                            else
                            {
                                bool isVersion2022 = classId.StartsWith("{65C8BBBB");
                                if (isVersion2022)
                                {
                                    result = new VISSIMCOM.VISSIMCOM2022();
                                }
                                else
                                {
                                    bool isVersion2023 = classId.StartsWith("{0AF6CC5C");
                                    if (isVersion2023)
                                    {
                                        result = new VISSIMCOM.VISSIMCOM2023();
                                    }
                                    else
                                    {
                                        bool isVersion2024 = classId.StartsWith("{EA8D3A06");
                                        if (isVersion2024)
                                        {
                                            result = new VISSIMCOM.VISSIMCOM2024();
                                        }
                                        else
                                        {
                                            bool isVersion2025 = classId.StartsWith("{F0E76FB3");
                                            if (isVersion2025)
                                            {
                                                result = new VISSIMCOM.VISSIMCOM2025();
                                            }
                                            else
                                            {
                                                bool isVersion2026 = classId.StartsWith("{DDE80009");
                                                if (isVersion2026)
                                                {
                                                    result = new VISSIMCOM.VISSIMCOM2026();
                                                }
                                                else
                                                {
                                                    // An unrecognised identifier falls through to null
                                                    // rather than raising an exception.
                                                    result = null;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return result;
    }
}
