using System;
using System.Threading.Tasks;
using CALTETIX.ProgramUpdate.Common.Utils;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests
{
    public class CommonTests
    {
        [Fact]
        public void ExecuteCommand_GivesOutputAndSuccess()
        {
            Assert.True(CommandUtils.ExecuteCommand("/bin/sh", "echo hello", "", "", out var output));
            Assert.Equal("hello", output.Trim());

            Assert.False(CommandUtils.ExecuteCommand("/bin/sh", "echo oops >&2; exit 3", "", "", out output));
            Assert.Equal("oops", output.Trim());

            // More on standard error than a pipe holds, while standard output is still open.
            var run = Task.Run(() => CommandUtils.ExecuteCommand("/bin/sh", "head -c 100000 /dev/zero | tr '\\0' e >&2; echo done", "", "", out output));
            Assert.True(run.Wait(TimeSpan.FromSeconds(20)) && run.Result);
            Assert.Equal("done\n" + new string('e', 100000), output);
        }
    }
}
