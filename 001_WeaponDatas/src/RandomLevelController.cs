/*
 * Exposes a single static IRandom field shared across all code.
 */
using Framework;
using UnityEngine;

public class RandomLevelController : MonoBehaviour {


    public static IRandom Random;

	
}
