/*
 * Drives KGdPepem from the command line, using args[0] and args[1] as host and port for
 * Set_Appserver and args[2] and args[3] as the login. The program goes on only when ProgramLogin
 * returns 0. Every call goes through Run, which prints the result flattened by Show. Run also
 * turns a COMException into a printed failure line, so the next call still runs. The provider
 * calls through Midas.IAppServer use the first name returned by AS_GetProviderNames, or an empty
 * string when none came back.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using KGdPepemBD;

namespace Example
{
    /// <summary>
    /// Does the desktop caller's part: creates KGdPepem, calls it through IKGdPepem and
    /// Midas.IAppServer as a COM client would, and prints what each call returns.
    /// Usage: Example.exe HOST PORT USER PASSWORD
    /// </summary>
    class Program
    {
        /// <summary>
        /// Renders nested object arrays recursively inside braces, so {"a", {"b", null}} prints as
        /// {a, {b, null}}. A null at any depth prints as the word null.
        /// </summary>
        static string Show(object value)
        {
            var items = value as object[];
            return items == null ? (value ?? "null").ToString() : "{" + string.Join(", ", items.Select(Show)) + "}";
        }

        /// <summary>
        /// Only COMException is caught. Any other exception thrown by a call ends the program.
        /// </summary>
        static void Run(string name, Func<object> call)
        {
            try
            {
                Console.WriteLine(name + ": " + Show(call()));
            }
            catch (COMException er)
            {
                Console.WriteLine(name + " failed: " + er.Message);
            }
        }

        static void Main(string[] args)
        {
            var kgdpepem = new KGdPepem();
            // Both variables refer to the one instance. The assignments compile because KGdPepem
            // implements both interfaces, so no cast is needed later.
            IKGdPepem pepem = kgdpepem;
            Midas.IAppServer appServer = kgdpepem;

            pepem.Set_Appserver(args[0], args[1]);
            // Starts at 1 so that a ProgramLogin that throws, and so never assigns login, still
            // counts as refused below. In that case error stays null.
            int login = 1;
            object user = null;
            string error = null;
            // The lambda writes login, user and error, which are captured from Main, so the check
            // below sees them after Run returns. The lambda yields user for printing.
            Run("ProgramLogin", () => { login = pepem.ProgramLogin(new object[] { args[2], args[3] }, out user, out error); return user; });
            if (login != 0)
            {
                Console.WriteLine("Login refused: " + error);
                return;
            }

            Run("BuscarFechaServidor", () => pepem.BuscarFechaServidor());
            Run("AsignaEmpresa", () => { pepem.AsignaEmpresa(new object[] { "01" }); return "sent"; });
            Run("ActualizarSalidas", () => { pepem.ActualizarSalidas("NOM001"); return "sent"; });
            Run("BuscarPathProgramaArreglo", () => { object paths; pepem.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "", "A", args[2], out paths); return paths; });
            Run("GenerarRMT", () => pepem.GenerarRMT(new object[] { "01", "2026" }));
            // DBNull.Value is sent as the input. The tests expect it to reach the server as a
            // one-element array holding an empty string.
            Run("Generic", () => { object output; int result = pepem.Generic(DBNull.Value, out output); return new object[] { result, output }; });
            Run("EjecutarSQL", () => { object output; string sqlError; int result = pepem.EjecutarSQL(new object[] { "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPL = :COD", "1" }, out output, out sqlError); return new object[] { result, output, sqlError }; });
            Run("Procesar", () => { object output; string processError; int result = pepem.Procesar(new object[] { "LIQUIDAR", "01" }, out output, out processError); return new object[] { result, output, processError }; });
            Run("Progreso", () => { object output; string progressError; int result = pepem.Progreso(new object[] { "LIQUIDAR" }, out output, out progressError); return new object[] { result, output, progressError }; });

            object names = null;
            Run("AS_GetProviderNames", () => names = appServer.AS_GetProviderNames());
            // Covers a non-array or empty answer, and also the case where AS_GetProviderNames
            // failed and names stayed null. The provider is then "", and the calls below still go
            // out with that name.
            string provider = names is object[] list && list.Length > 0 ? list[0].ToString() : "";
            Run("AS_GetParams", () => { object ownerData = "owner"; return appServer.AS_GetParams(provider, ref ownerData); });
            Run("AS_GetRecords", () =>
            {
                object parameters = new object[] { "1" }, ownerData = "owner";
                int recsOut;
                object records = appServer.AS_GetRecords(provider, -1, out recsOut, 0, "SELECT NOM_EMPL FROM EMPLEADOS WHERE COD_EMPL = :COD", ref parameters, ref ownerData);
                return new object[] { records, recsOut };
            });
            Run("AS_DataRequest", () => appServer.AS_DataRequest(provider, new object[] { "next" }));
            Run("AS_RowRequest", () => { object ownerData = "owner"; return appServer.AS_RowRequest(provider, new object[] { "1" }, 1, ref ownerData); });
            Run("AS_ApplyUpdates", () =>
            {
                object ownerData = "owner";
                int errorCount;
                object result = appServer.AS_ApplyUpdates(provider, new object[] { "1", "NUEVO" }, 0, out errorCount, ref ownerData);
                return new object[] { result, errorCount };
            });
            Run("AS_Execute", () => { object parameters = new object[] { "1" }, ownerData = "owner"; appServer.AS_Execute(provider, "UPDATE EMPLEADOS SET ACTIVO = 'S' WHERE COD_EMPL = :COD", ref parameters, ref ownerData); return "sent"; });
            // Calls made after Dispose raise COMException, as the tests check.
            kgdpepem.Dispose();
        }
    }
}
