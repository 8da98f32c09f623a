using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Components on the Controller that take their settings from the downloaded config.
/// </summary>
public interface ISetFromConfig
{
	void SetFromConfig(IDictionary<string, object> config);
}
