using System;
using System.IO;
using UnityEngine;

/// <summary>The game started as a player starts it, on a save folder of the test's own.</summary>
public static class Play
{
    public static StringWriter Printed { get; private set; }

    public static string Folder(string name) => Path.Combine(Path.GetTempPath(), "rooftop-runner-tests", name);

    /// <summary>Removes the folder, so the next start finds no save.</summary>
    public static void Clean(string name)
    {
        if (Directory.Exists(Folder(name))) Directory.Delete(Folder(name), true);
    }

    /// <summary>Writes a profile with the game's own save code before the game starts.</summary>
    public static void Profile(string name, Action<PlayerData> edit)
    {
        Clean(name);
        Application.persistentDataPath = Folder(name);
        PlayerDataManager.LoadPlayerData();
        edit(PlayerDataManager.playerData);
        PlayerDataManager.SavePlayerData();
    }

    /// <summary>A profile that has done the tutorial, so runs are plain runs.</summary>
    public static void Veteran(string name) => Profile(name, p => { p.isTutorialCompleted = true; p.totalEnemiesKill = 2; });

    /// <summary>A run of a profile that has done the tutorial, begun with a tap on the main menu and played for the seconds.</summary>
    public static Session Running(string name, float seconds, int seed = 1)
    {
        Veteran(name);
        Session game = Start(name, seed);
        game.Wait(4);
        game.Execute("tap");
        game.Wait(seconds);
        return game;
    }

    /// <summary>Plays on until the text is on the screen, then leaves time for the game to take input.</summary>
    public static void Hint(Session game, string text)
    {
        for (int i = 0; i < 300 && !game.Screen().Contains(text); i++) game.Frames(3);
        Xunit.Assert.Contains(text, game.Screen());
        game.Wait(0.5f);
    }

    /// <summary>An enemy standing on the runner's platform, the given metres ahead, spawned the game's way.</summary>
    public static Enemy EnemyAhead(float metres)
    {
        Transform runner = MainLoop.Instance.player.transform;
        Platform platform = System.Array.Find(UnityEngine.Object.FindObjectsOfType<Platform>(), p =>
        {
            Bounds b = p.GetComponent<BoxCollider>().bounds;
            return b.min.x <= runner.position.x && b.max.x > runner.position.x + metres && Mathf.Abs(b.max.y - runner.position.y) < 0.2f;
        });
        var spawner = UnityEngine.Object.Instantiate(Config.Instance.Prefabs.prefab_EnemySpawner, runner.position + new Vector3(metres, 0, 0),
            Quaternion.identity, platform.transform).GetComponent<EnemySpawner>();
        DistrictManager.enemySpawner(spawner);
        spawner.percentOfCars = 0;
        spawner.enemiesRunningPercent = 0;
        spawner.spawn();
        return spawner.GetComponentInChildren<Enemy>();
    }

    /// <summary>A copy of the prefab placed ahead of and above the runner.</summary>
    public static GameObject Put(GameObject prefab, float ahead, float up) =>
        UnityEngine.Object.Instantiate(prefab, MainLoop.Instance.player.transform.position + new Vector3(ahead, up, 0), Quaternion.identity);

    /// <summary>Where the object shows on the screen.</summary>
    public static Vector3 OnScreen(Component c) => MainLoop.Instance.gameCamera.WorldToScreenPoint(c.transform.position + Vector3.up);

    public static Session Start(string name, int seed = 1)
    {
        Printed = new StringWriter();
        Console.SetOut(Printed);
        return new Session(Folder(name), seed, output: Printed);
    }
}
