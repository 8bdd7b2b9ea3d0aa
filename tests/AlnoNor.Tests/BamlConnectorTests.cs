/*
 * Checks that BamlConnector.Assign sets the owner field named at the given index of the names
 * array, skips indexes whose name is null, and throws MissingFieldException for a name the owner
 * has no field for.
 */
using AlnoNor.Infrastructure;

namespace AlnoNor.Tests;

public class BamlConnectorTests
{
    private sealed class Owner
    {
        internal object? First;
        internal object? Second;
    }

    [Fact]
    public void AssignSetsTheFieldItsIdNamesAndSkipsUnnamedIds()
    {
        var owner = new Owner();
        string?[] names = [null, "First", null, "Second"];

        BamlConnector.Assign(owner, 1, "a", names);
        BamlConnector.Assign(owner, 2, "template element", names);
        BamlConnector.Assign(owner, 3, "b", names);

        Assert.Equal("a", owner.First);
        Assert.Equal("b", owner.Second);
        Assert.Throws<MissingFieldException>(() => BamlConnector.Assign(owner, 0, "x", ["Missing"]));
    }
}
