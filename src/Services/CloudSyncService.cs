using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Data.Sqlite;

namespace AlnoNor.Services;

/// <summary>
/// Same members as CloudMirrorStatus, but the two types are separate and don't convert.
/// </summary>
public enum CloudSyncStatus
{
    Disabled,
    NotConfigured,
    Ready,
    Syncing,
    Synced,
    Offline
}

public enum CloudMirrorStatus
{
    Disabled,
    NotConfigured,
    Ready,
    Syncing,
    Synced,
    Offline
}
