// Plays the COM client's part: ClienteKBpSaldo.exe HOST PORT USER PASSWORD
using System;
using KBpSaldoBD;

namespace ClienteKBpSaldo
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (KBpSaldo saldo = new KBpSaldo())
            {
                saldo.Set_Appserver(args[0], args[1]);

                object dataOut;
                string txtError;
                // The user and password go in as an object array. When the server can't be reached
                // the call still returns 0 and puts the error in txtError, as the tests check, so
                // the check below tests both.
                int res = saldo.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out txtError);

                Console.WriteLine("ProgramLogin: " + res + " " + txtError);
                if (res != 0 || txtError != "")
                    return 1;

                int errores, recs;
                object ownerData = null, parametros = DBNull.Value;

                // The in-memory server adds each newline-separated line as one record of provider
                // Saldos, creating the provider on first use.
                saldo.AS_ApplyUpdates("Saldos", "1001;Caja;2500\n1002;Bancos;7300", 0, out errores, ref ownerData);
                Console.WriteLine("AS_GetProviderNames: " + saldo.AS_GetProviderNames());
                // Count -1 and a null filter ask for every record, so both lines just sent come
                // back.
                Console.WriteLine("AS_GetRecords:\n" + saldo.AS_GetRecords("Saldos", -1, out recs, 0, null, ref parametros, ref ownerData));
                Console.WriteLine("BuscarFechaServidor: " + saldo.BuscarFechaServidor());
            }
            return 0;
        }
    }
}
