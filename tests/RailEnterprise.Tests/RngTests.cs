/*
 * Checks that a seeded Rng forks repeatable streams by name: the same name repeats, and different
 * names or indices give different values.
 */
using RailEnterprise.Core.Common;

namespace RailEnterprise.Tests;

public class RngTests
{
    [Fact]
    public void RngForksStayTheSameForTheSameName()
    {
        var rng = new Rng(42);
        Assert.Equal(rng.Fork("towns").NextU64(), rng.Fork("towns").NextU64());
        Assert.NotEqual(rng.Fork("towns").NextU64(), rng.Fork("industries").NextU64());
        // Omitting the index matches index zero.
        Assert.Equal(rng.Fork("towns").NextU64(), rng.Fork("towns", 0).NextU64());
        Assert.NotEqual(rng.Fork("towns", 1).NextU64(), rng.Fork("towns", 2).NextU64());
    }
}
