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
        }
    }
}
