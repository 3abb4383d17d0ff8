/*
 * Holds the game's progress: game modes, crash protections counted per mode, open levels per
 * location, the car list and two purchase flags. Awake publishes the component through the static
 * Instance, and other components such as GuiManager read and change it through that property. The
 * unlock methods only set values in these arrays. They check no index, so a mode, location or car
 * outside the arrays throws.
 */
using UnityEngine;
using System;

[Serializable]
public class CarData
{
    public string name;
    public bool unlocked;
}

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Each Awake overwrites this, so the most recently created GameManager is the one every caller
    /// sees.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public int freeProtectionForFun = 5;
    public int freeProtectionForKids = 10;
    public CarData[] carDatas = new CarData[0];
    public bool gamePause;
    public bool gameEnd;
    public int gameMode;                                        // 0 Normal, 1 Fun, 2 Kids, 3 Invincible
    public bool[] unlockedModes = { true, false, false, false }; // by game mode
    public int[] crashProtections = new int[4];                 // by game mode
    public int levelsPerLocation = 10;
    public int[] openLevels = { 1 };                            // how many levels are open, by location

    public bool UnlimitedCrashProtectionPurchased { get; set; }
    public bool AdsRemover { get; set; }

    /// <summary>
    /// Reads and writes the slot for the current gameMode. For example, gameMode 2 uses
    /// crashProtections[2]. A gameMode outside 0 to 3 throws IndexOutOfRangeException.
    /// </summary>
    public int CrashProtectionFromMode
    {
        get { return crashProtections[gameMode]; }
        set { crashProtections[gameMode] = value; }
    }

    void Awake()
    {
        Instance = this;
    }

    public void UnlockMode(int mode)
    {
        unlockedModes[mode] = true;
    }

    public void UnlockAllModes()
    {
        // Starts at 1 because mode 0 is already true in the default unlockedModes.
        for (int mode = 1; mode < unlockedModes.Length; mode++)
        {
            UnlockMode(mode);
        }
    }

    public void UnlockAllLevels(int location)
    {
        // By default openLevels has one entry, so only location 0 is valid here.
        openLevels[location] = levelsPerLocation;
    }

    public void UnlockCar(int index)
    {
        carDatas[index].unlocked = true;
    }

    public void UnlockAllCars()
    {
        foreach (CarData car in carDatas)
        {
            car.unlocked = true;
        }
    }
}
