/*
 * Declares an interface returning one Vector3 and three float values from implementers.
 */
using UnityEngine;

public interface Metrics
{
    Vector3 zero();
    float dx();
	float dy();
	float boardScale();
}
