// Stand-in for the remote signing server that a cash register reaches over TCP. Built on the project's
// own SocketDataSerialisation and Utils_Intern: per connection it reads one SCRksvSocketData as XML until it
// is whole, does the asked function with this machine's cards, and writes the answer in one write.
namespace StandIns
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using DalveTo;

    public static class SignServer
    {
        public static void Run(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    try
                    {
                        stream.ReadTimeout = 5000;
                        byte[] answer = Encoding.UTF8.GetBytes(SocketDataSerialisation.ObjectToString(Answer(ReadRequest(stream))));
                        stream.Write(answer, 0, answer.Length);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex.Message);
                    }
                }
            }
        }

        private static SCRksvSocketData ReadRequest(NetworkStream stream)
        {
            return SocketDataSerialisation.StreamToObject(stream) ?? throw new Exception("Verbindung vor Ende der Anfrage geschlossen.");
        }

        private static SCRksvSocketData Answer(SCRksvSocketData request)
        {
            SCRksvSocketData answer = new SCRksvSocketData();
            answer.FunktionCode = request.FunktionCode;
            switch (request.FunktionCode)
            {
                case SCRksvSocketFunktionCode.CHECK_SERVER_RUNNING:
                    answer.Out_ServerRunOK = true;
                    break;
                case SCRksvSocketFunktionCode.GET_SEE_SNR:
                    answer.Out_SEE_SNR_Liste = Utils_Intern.GetSEEZertifikatSeriennummern(true);
                    break;
                case SCRksvSocketFunktionCode.SIGNIERE_DATEN:
                    string error;
                    if (!Utils_Intern.Signieren(request.In_hexSEEZertSNrUse, request.In_AufbereiteteBelegdaten, out answer.Out_JWSSignaturKompakt, out answer.Out_MaschinenLesbarerCode, out error))
                        answer.LastError = error;
                    break;
            }
            return answer;
        }
    }
}
