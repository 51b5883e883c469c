using balmy.Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace balmy.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsAndQuits()
        {
            var session = new Session(0);
            session.Execute("wait 1");
            Assert.Equal(61, Time.frameCount);
            session.Execute("quit");
            Assert.True(Engine.quitRequested);
        }
    }
}
