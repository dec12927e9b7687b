/*
 * Checks that a priority set for an executable can be read back and is gone after removal. The
 * first removal clears anything a failed earlier run left behind.
 */
using TorvoLix.Tweaks;
using Xunit;

namespace TorvoLix.Tests
{
    public class CpuTests
    {
        [Fact]
        public void Priority_IsSetReadBackAndRemoved()
        {
            const string exe = "TorvoLixTestGame.exe";
            CPU.RemovePriorities(exe);
            Assert.False(CPU.IsPrioritySet(exe, CPU.High));
            CPU.SetPriority(exe, CPU.High);
            Assert.True(CPU.IsPrioritySet(exe, CPU.High));
            CPU.RemovePriorities(exe);
            Assert.False(CPU.IsPrioritySet(exe, CPU.High));
        }
    }
}
