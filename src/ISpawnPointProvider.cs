/*
 * Contract for anything that can hand out a random 2D position on request.
 */
using UnityEngine;

public interface ISpawnPointProvider
{
    Vector2 GetRandomPoint();
}
