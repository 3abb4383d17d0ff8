/*
 * Builds the level selection flags for one location from GameManager.Instance. For example,
 * levelsPerLocation 10 and openLevels[location] 3 give three true flags and then seven false ones,
 * so a GameManager must have run Awake first.
 */
using UnityEngine;

public class GuiManager : MonoBehaviour
{
    public static GuiManager Instance { get; private set; }

    public bool[] levelButtonsOpen = new bool[0];               // what the level selection shows

    void Awake()
    {
        Instance = this;
    }

    public void PrepareLevelSelection(int location)
    {
        GameManager game = GameManager.Instance;
        levelButtonsOpen = new bool[game.levelsPerLocation];
        for (int level = 0; level < levelButtonsOpen.Length; level++)
        {
            levelButtonsOpen[level] = level < game.openLevels[location];
        }
    }
}
