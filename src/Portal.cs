/*
 * A city building with no behaviour beyond the CityBuilding base.
 */
using UnityEngine;

public class Portal : CityBuilding {
}
