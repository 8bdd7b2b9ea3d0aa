/*
 * Plain data holder for an update manifest's version, package address, hash text and optional
 * release notes; the string properties default to empty.
 */
using System;
using System.IO.Compression;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Win32;

namespace AlnoNor.Services;

public sealed class OnlineUpdateManifest
{
    public string Version { get; set; } = string.Empty;
    public string PackageUrl { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public string? ReleaseNotes { get; set; }
}
