/*
 * Two ways to get requirements: one hands back an enumerator to step through, the other returns a
 * ready list.
 */
using System.Collections.Generic;
using System.Collections;

namespace Game.Requirements {
    public interface IRequirementsObject {
        IEnumerator<Requirement> getRequirements();
    }

    public interface IRequirementExtractor {
        List<Requirement> getRequirements();
    }
}
