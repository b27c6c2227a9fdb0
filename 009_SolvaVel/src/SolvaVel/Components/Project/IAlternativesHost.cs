using LcModel;

namespace LcComponents;

/// <summary>The list of alternatives that an AlternativeCard sits in (cascaded as "AlternativesComponent").</summary>
public interface IAlternativesHost
{
    void CloneVersion(LcVersion version);

    void DeleteVersion(LcVersion version);
}
