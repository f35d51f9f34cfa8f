/*
 * Declares serializable subclasses of UnityEvent that each take one argument, because Unity
 * serializes and shows in the inspector only concrete event types, not the generic UnityEvent<T>.
 */
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	[System.Serializable] public class BooleanEvent : UnityEvent<bool> {};
	[System.Serializable] public class FloatEvent : UnityEvent<float> {};
	[System.Serializable] public class DoubleEvent : UnityEvent<double> {};
	[System.Serializable] public class IntEvent : UnityEvent<int> {};
	[System.Serializable] public class Vector3Event : UnityEvent<Vector3> {};
	[System.Serializable] public class Vector2Event : UnityEvent<Vector2> {};
}
