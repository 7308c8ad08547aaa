/*
 * Groups user ids into tiers. It finds the first tier that contains a given id and returns a copy
 * of a tier reordered with a seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Engine;

public class ExperimentTiersConfig
{
    public List<List<string>> TieredUserIds;

    public List<string> FindUserTier(string userId)
    {
        // Returns null when no tier holds the id.
        return TieredUserIds.FirstOrDefault(tier => tier.Exists(str => str == userId));
    }

    public List<string> ShuffledIds(List<string> tier, int experimentHash)
    {
        List<string> ids = new List<string>(tier);
        ids.Shuffle(new System.Random(experimentHash));
        return ids;
    }
}
