/*
 * Passes when the user's assigned variant for ExperimentName is one of the accepted variants; with
 * variants {1, 2}, a user in variant 2 passes and one in variant 0 fails.
 */
using System.Collections.Generic;

public class ExperimentCondition : Condition
{
    public ExperimentCondition(string experimentName, HashSet<int> experimentVariants)
    {
        ExperimentName = experimentName;
        ExperimentVariants = experimentVariants;
    }

    public string ExperimentName { get; private set; }

    public HashSet<int> ExperimentVariants { get; private set; }

    public override bool IsValid()
    {
        return ExperimentVariants.Contains(UserManager.Instance.GetExperiment(ExperimentName));
    }

    public const string ConfigKey = "Experiment";
}
