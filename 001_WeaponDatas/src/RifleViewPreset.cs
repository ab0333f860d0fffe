/*
 * Holds seven Transform references set in the Unity Inspector and exposes each through a getter
 * only, so other code can read them but not reassign them.
 */
using UnityEngine;

public class RifleViewPreset : MonoBehaviour
{
	/// <summary>
	/// These fields are private but serialized, so Unity stores the value set in the Inspector; any
	/// left unassigned stays null.
	/// </summary>
	[SerializeField] private Transform _baseView;
	[SerializeField] private Transform _scopeView;
	[SerializeField] private Transform _bodyView;
	[SerializeField] private Transform _muzzleView;
	[SerializeField] private Transform _clipView;
	[SerializeField] private Transform _gripView;
	[SerializeField] private Transform _ammoView;
	/// <summary>
	/// The getters return the field unchanged, with no null check.
	/// </summary>
	public Transform BaseView { get { return _baseView; } }
	public Transform BodyView { get { return _bodyView; } }
	public Transform ScopeView { get { return _scopeView; } }
	public Transform MuzzleView { get { return _muzzleView; } }
	public Transform ClipView { get { return _clipView; } }
	public Transform GripView { get { return _gripView; } }
	public Transform AmmoView { get { return _ammoView; } }
}
