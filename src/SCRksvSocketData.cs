/*
 * Message exchanged with a remote signing service: FunktionCode selects the action, In_ fields
 * carry the request, Out_ fields and LastError the reply.
 */
namespace DalveTo
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class SCRksvSocketData
    {
        public SCRksvSocketFunktionCode FunktionCode;

        public string LastError;

        public bool Out_ServerRunOK;

        public List<string> Out_SEE_SNR_Liste;

        public string In_AufbereiteteBelegdaten;
        public string In_hexSEEZertSNrUse;

        public string Out_JWSSignaturKompakt;
        public string Out_MaschinenLesbarerCode;
    }
}
