using CALTETIX.IPC.Pipe;
using System;
using Xunit;

namespace CALTETIX.ProgramUpdate.Tests
{
    /// <summary>
    /// Subject is static: every test that uses it runs in this collection, against one center and one
    /// endpoint in the test process; so do the tests of the Lib's singletons and CoreConfig (LibFixture).
    /// </summary>
    [CollectionDefinition("Subject")]
    public class SubjectCollection : ICollectionFixture<SubjectFixture>, ICollectionFixture<LibFixture>
    {
    }

    public class SubjectFixture : IDisposable
    {
        public static readonly string CenterName = $"CALTETIX.Tests.{Environment.ProcessId}";

        public SubjectFixture()
        {
            Subject.InitIPCCenter(CenterName);
            Subject.InitIPCEndpoint(CenterName);
        }

        public void Dispose()
        {
            Subject.DisposeIPCEndpoint();
            Subject.DisposeIPCCenter();
        }
    }
}
