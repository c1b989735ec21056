using System;
using DorreVan.Common.Utility.Logging;
using Xunit;

namespace DorreVan.Tests.Utility
{
    public class LogTests
    {
        [Fact]
        public void PropagatePolicyAsksForRethrowAndLogOnlyDoesNot()
        {
            Assert.True(Log.HandleException(new InvalidOperationException("x"), "Propagate Policy"));
            Assert.False(Log.HandleException(new InvalidOperationException("x"), "Log Only Policy"));
            Assert.False(Log.HandleException(new InvalidOperationException("x"), typeof(LogTests)));
        }

        [Fact]
        public void CategoryDeniedInTheAppConfigIsNotLogged()
        {
            Assert.False(Log.IsDebugEnabled);
            Assert.True(Log.IsErrorEnabled);
        }
    }
}
