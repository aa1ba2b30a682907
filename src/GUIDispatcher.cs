using UnityEngine;

public class GUIDispatcher : MonoBehaviour
{
    public LSTUnits UnitsList;

    void Awake() {
    }

    /// <summary>
    /// Вызов матча
    /// </summary>
    public void openBattleInterface() {
    }

    /// <summary>
    /// Вызов экспослоринга
    /// </summary>
    public void openExploreInterface() {
        // Exploring hides the unit list.
        UnitsList.gameObject.SetActive(false);
    }
}
