using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Http;

namespace VelvaTo.XD.Security;

/// <summary>
/// Login attempt throttling (brute-force protection), held in memory.
///
/// Uses two keys for each login attempt: by client IP and by username. When either
/// key reaches MaxFailedAttempts failures inside the failure window, that key is
/// locked (regardless of whether the password was right) for LockoutDuration.
/// </summary>
public static class LoginThrottle
{
    /// <summary>
    /// With the window of 5 minutes, a fifth failure within that window locks the key for 15
    /// minutes.
    /// </summary>
    public const int MaxFailedAttempts = 5;
    public static readonly TimeSpan FailureWindow = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan LockoutDuration = TimeSpan.FromMinutes(15);

    private class AttemptEntry
    {
        public int Failures;
        public DateTime WindowStartUtc;
        public DateTime LockedUntilUtc;
    }

    /// <summary>
    /// Entries are shared by all threads. Mutations of a single entry happen under a lock on that
    /// entry.
    /// </summary>
    private static readonly ConcurrentDictionary<string, AttemptEntry> _attempts = new ConcurrentDictionary<string, AttemptEntry>();
    /// <summary>
    /// Pruning starts only once the dictionary holds more than 10000 keys.
    /// </summary>
    private const int _pruneThreshold = 10000;

    /// <summary>Indicates whether this attempt (IP or username) is currently locked out.</summary>
    public static bool IsLockedOut(string clientIp, string username, out TimeSpan retryAfter)
    {
        var now = DateTime.UtcNow;
        // Takes the later lock end of the IP key and the user key. A missing key counts as
        // DateTime.MinValue, so it never locks.
        DateTime lockedUntil = new[] { IpKey(clientIp), UserKey(username) }
            .Select(key => _attempts.TryGetValue(key, out var e) ? e.LockedUntilUtc : DateTime.MinValue)
            .Max();

        // For example, locked until 10:15 and checked at 10:05 gives a retryAfter of 10 minutes.
        retryAfter = lockedUntil > now ? lockedUntil - now : TimeSpan.Zero;
        return lockedUntil > now;
    }

    /// <summary>
    /// Records a failed attempt for the given IP and username. Increments both counters
    /// and locks either one when it reaches the threshold.
    /// </summary>
    public static void RegisterFailure(string clientIp, string username)
    {
        var now = DateTime.UtcNow;
        if (_attempts.Count > _pruneThreshold)
            Prune(now);

        // Both keys are counted, so one IP trying many users and one user tried from many IPs are
        // each caught.
        foreach (var key in new[] { IpKey(clientIp), UserKey(username) })
        {
            var entry = _attempts.GetOrAdd(key, _ => new AttemptEntry { WindowStartUtc = now });
            lock (entry)
            {
                // Once the window has passed since the first failure, counting restarts, so
                // failures spread out slowly never lock.
                if (now - entry.WindowStartUtc > FailureWindow)
                {
                    entry.Failures = 0;
                    entry.WindowStartUtc = now;
                }
                entry.Failures++;
                if (entry.Failures >= MaxFailedAttempts)
                {
                    entry.LockedUntilUtc = now.Add(LockoutDuration);
                    // The counter resets on lock, so after the lockout ends it takes another five
                    // failures to lock again.
                    entry.Failures = 0;
                    entry.WindowStartUtc = now;
                }
            }
        }
    }

    /// <summary>Records a successful login: clears this username's count (counters by IP
    /// are left to expire on their own so accounts shared from the same network are not degraded).</summary>
    public static void RegisterSuccess(string username)
    {
        // Only the user key is removed. An active IP lock stays in place until it expires.
        _attempts.TryRemove(UserKey(username), out _);
    }

    /// <summary>
    /// Real client IP. The CF-Connecting-IP header is trusted only when the request
    /// arrives from a loopback address; otherwise the remote address is the throttle key.
    /// </summary>
    public static string GetClientIp(HttpRequestMessage request)
    {
        string remoteIp = request.GetOwinContext()?.Request.RemoteIpAddress;

        // The forwarded header is honoured only when the direct peer is loopback, such as a local
        // proxy. Other callers cannot spoof the key this way.
        if (IPAddress.TryParse(remoteIp, out var parsedIp) &&
            IPAddress.IsLoopback(parsedIp) &&
            request.Headers.TryGetValues("CF-Connecting-IP", out var values))
        {
            string cfIp = values.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(cfIp))
                return cfIp.Trim();
        }

        // Requests with no known address all share the "unknown" key and are therefore throttled
        // together.
        return remoteIp ?? "unknown";
    }

    private static string IpKey(string clientIp) => "ip:" + (clientIp ?? "unknown");
    /// <summary>
    /// Trimmed and upper-cased, so " Admin" and "admin" count as the same user. A null user name
    /// becomes "user:".
    /// </summary>
    private static string UserKey(string username) => "user:" + (username ?? string.Empty).Trim().ToUpperInvariant();

    private static void Prune(DateTime now)
    {
        foreach (var entry in _attempts)
        {
            // Removes only entries that are neither locked nor inside an open window, so active
            // lockouts survive pruning.
            if (entry.Value.LockedUntilUtc <= now && now - entry.Value.WindowStartUtc > FailureWindow)
                _attempts.TryRemove(entry.Key, out _);
        }
    }
}
