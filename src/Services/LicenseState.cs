/*
 * Declares an enum with three values: Trial, Active and Expired.
 */
using System.Security.Cryptography;

namespace AlnoNor.Services;

public enum LicenseState { Trial, Active, Expired }
