using UnityEngine;

[RequireComponent(typeof(Config))]
public class GooglePlayGameServices : MonoBehaviour
{
}
