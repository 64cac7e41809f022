/*
 * Names the three functions a socket request can ask for, numbered 0 to 2.
 */
namespace DalveTo
{
    public enum SCRksvSocketFunktionCode
    {
        CHECK_SERVER_RUNNING,
        GET_SEE_SNR,
        SIGNIERE_DATEN
    }
}
