/*
 * Scene identifiers with fixed values, marked with an attribute from the Generators namespace.
 */
using Code.Infrastructure.Generators;
using UnityEngine;

namespace Code.Infrastructure.SceneLoader
{
    [SceneIdEnum]
    public enum SceneId
    {
        Testing                 = 0,
        FirstTestingSegment     = 1,
        SecondTestingSegment    = 2,
    }
}
