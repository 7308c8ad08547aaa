/*
 * Holds one server-defined push campaign and decides whether a given user may still collect it.
 * The constructor builds a Resource reward only from a usable type and amount. IsUserEligible
 * combines the active flag, the time window, the experiment variant, the platform, the game
 * version and a per-user collected flag.
 */
using System;
using UnityEngine;
using Engine;

public class PushData
{
    /// <summary>
    /// The ID is appended to this prefix to form the user flag marking the push as collected, e.g.
    /// ID abc gives CollectedPush_abc.
    /// </summary>
    public const string FLAG_PREFIX = "CollectedPush_";

    public PushData(string id, bool isActive, string rewardType, int rewardAmount, DateTime startsAt, DateTime expiresAt,
        int experimentVariant, string platform, string targetVersion)
    {
        ID = id;
        IsActive = isActive;
        // An empty type or an amount of zero or less leaves Reward null, so callers must handle a
        // push with no reward.
        Reward = !string.IsNullOrEmpty(rewardType) && rewardAmount > 0 ? new Resource()
            {
                Name = rewardType,
                Count = rewardAmount
            } : null;
        StartsAt = startsAt;
        ExpiresAt = expiresAt;
        ExperimentVariant = experimentVariant;
        Platform = platform;
        TargetVersion = targetVersion;
    }

    public string ID { get; private set; }

    public bool IsActive { get; private set; }

    public Resource Reward { get; private set; }

    public DateTime StartsAt { get; private set; }

    public DateTime ExpiresAt { get; private set; }

    public int ExperimentVariant { get; private set; }

    public string Platform { get; private set; }

    public string TargetVersion { get; private set; }

    public bool IsUserEligible(User user)
    {
        const string platformCheck = "android";
        DateTime now = DateTime.UtcNow;
        // Both time bounds are strict, so a push is ineligible at exactly StartsAt or ExpiresAt. A
        // negative variant matches every experiment group, and an empty platform or version
        // matches any. The platform check ignores case, so "Android" passes.
        return IsActive && StartsAt < now && ExpiresAt > now
            && (ExperimentVariant < 0 || ExperimentVariant == UserManager.Instance.GetExperiment("PushNotifs"))
            && (string.IsNullOrEmpty(Platform) || Platform.ToLower() == platformCheck)
            && (string.IsNullOrEmpty(TargetVersion) || TargetVersion == PlatformConstants.GAME_VERSION)
            && !user.HasFlag(FLAG_PREFIX + ID);
    }
}
