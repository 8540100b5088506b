/*
 * Data shapes for a bench child process: the init object carries an Id, the context holds a
 * Touched counter, and the result has no members.
 */
using Newtonsoft.Json.Linq;
using WFM.Common.Definitions.Process;
using WFM.Common.Definitions.Stages.Definitions;
using SAL.Abstractions;

namespace WFM.Sources.PROCESS
{
    public class SystemBenchChildInitObject
    {
        public long Id { get; set; }
    }

    public class SystemBenchChildContext
    {
        public int Touched { get; set; }
    }

    public class SystemBenchChildProcessResult
    {
    }
}
