using System;
using BepInEx.Bootstrap;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LCGarriDor.Tests;

/// <summary>
/// Boots the host session once and loads the plug-ins from the test's own folder through the
/// Chainloader, then lets the game start: the plug-in loads once per process, as in the game.
/// </summary>
public sealed class HostFixture
{
    public HostFixture()
    {
        HostSession.Setup();
        Chainloader.LoadPlugins(AppContext.BaseDirectory);
        HostSession.LoadScene();
    }
}

[CollectionDefinition("Host")]
public class HostCollection : ICollectionFixture<HostFixture> { }
