using UnityEngine;

namespace RiverStrike.Example {
/// <summary>
/// Builds in code what the Unity scene holds: camera, sun, placeholder models, materials, three
/// landscapes, silent music, the RiverGame and its RiverHud. The models are placeholder art made of
/// plain primitives, carrying the parts that the game looks up by name.
/// </summary>
public static class RiverScene
{
    static Transform templates;

    public static RiverGame Build()
    {
        var camera = new GameObject("Flight camera").AddComponent<Camera>();
        camera.fieldOfView = 60f;
        var sun = new GameObject("Sun").AddComponent<Light>();
        sun.type = LightType.Directional;
        RenderSettings.sun = sun;

        var root = new GameObject("Placeholder models");
        root.SetActive(false);
        templates = root.transform;

        var game = new GameObject("River game").AddComponent<RiverGame>();
        game.flightCamera = camera;
        foreach (var field in typeof(RiverGame).GetFields())
            if (field.FieldType == typeof(Material)) field.SetValue(game, Paint(field.Name, Color.white));
        game.aircraftModel = Aircraft();
        game.boatModel = Model("Boat", Part(PrimitiveType.Cube, "Hull", new Vector3(0, .3f, 0), new Vector3(1.6f, .6f, 3.6f), "Boat paint"),
            Part(PrimitiveType.Cube, "Cabin", new Vector3(0, .9f, -.4f), new Vector3(1f, .7f, 1.2f), "Boat paint"));
        game.fuelModel = Model("Fuel depot", Part(PrimitiveType.Cube, "Platform", new Vector3(0, .1f, 0), new Vector3(3.5f, .2f, 3.5f), "Depot paint"),
            Part(PrimitiveType.Sphere, "SupplyBeacon left", new Vector3(-1.5f, .4f, 1.5f), Vector3.one * .35f, "Beacon"),
            Part(PrimitiveType.Sphere, "SupplyBeacon right", new Vector3(1.5f, .4f, 1.5f), Vector3.one * .35f, "Beacon"),
            Part(PrimitiveType.Cube, "YAKIT integrated nameplate", new Vector3(0, .6f, 0), new Vector3(2.4f, .1f, 1f), "Depot paint"));
        game.tankModel = Tank();
        game.helicopterModel = Helicopter();
        game.birdModel = Bird();
        game.houseModel = Model("House", Part(PrimitiveType.Cube, "Walls", new Vector3(0, 1.5f, 0), new Vector3(5f, 3f, 4f), "Wall paint"),
            Part(PrimitiveType.Cube, "Roof", new Vector3(0, 3.4f, 0), new Vector3(5.4f, .8f, 4.4f), "Roof paint"));
        game.music = AudioClip.Create("music", 44100, 1, 44100, false);
        game.bridgeMusic = AudioClip.Create("bridgeMusic", 44100, 1, 44100, false);

        var cedar = Model("Cedar", Part(PrimitiveType.Cube, "Trunk", new Vector3(0, 2f, 0), new Vector3(.5f, 4f, .5f), "Bark"),
            Part(PrimitiveType.Sphere, "Crown", new Vector3(0, 6.5f, 0), new Vector3(2.6f, 6f, 2.6f), "Needles"));
        var broadleaf = Model("Broadleaf", Part(PrimitiveType.Cube, "Trunk", new Vector3(0, 2f, 0), new Vector3(.6f, 4f, .6f), "Bark"),
            Part(PrimitiveType.Sphere, "Crown", new Vector3(0, 6f, 0), new Vector3(4.5f, 4.5f, 4.5f), "Leaves"));
        var boulder = Model("Boulder", Part(PrimitiveType.Sphere, "Rock", new Vector3(0, 2f, 0), new Vector3(3f, 4f, 3f), "Stone"));
        game.landscapes = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            var landscape = new GameObject("Landscape " + (i + 1));
            var environment = landscape.AddComponent<RiverEnvironment>();
            foreach (var field in typeof(RiverEnvironment).GetFields())
                if (field.FieldType == typeof(Material)) field.SetValue(environment, Paint(field.Name, Color.white));
            environment.cedar = cedar; environment.broadleaf = broadleaf; environment.boulder = boulder;
            game.landscapes[i] = landscape;
        }
        new GameObject("River HUD").AddComponent<RiverHud>().game = game;
        return game;
    }

    static Material Paint(string name, Color color) => new Material(Shader.Find("Standard")) { name = name, color = color };

    static Transform Part(PrimitiveType shape, string name, Vector3 position, Vector3 scale, string material)
    {
        var part = GameObject.CreatePrimitive(shape);
        part.name = name;
        part.transform.localPosition = position;
        part.transform.localScale = scale;
        part.GetComponent<Renderer>().sharedMaterial = Paint(material, Color.white);
        return part.transform;
    }

    static Transform Pivot(string name, Vector3 position, params Transform[] parts)
    {
        var pivot = new GameObject(name).transform;
        foreach (var part in parts) part.SetParent(pivot, false);
        pivot.localPosition = position;
        return pivot;
    }

    static GameObject Model(string name, params Transform[] parts)
    {
        var model = new GameObject(name);
        model.transform.SetParent(templates, false);
        foreach (var part in parts) part.SetParent(model.transform, false);
        return model;
    }

    static GameObject Aircraft() => Model("Aircraft",
        Part(PrimitiveType.Cube, "Fuselage", Vector3.zero, new Vector3(.8f, .5f, 3.2f), "Aircraft paint"),
        Part(PrimitiveType.Cube, "Wings", new Vector3(0, 0, -.2f), new Vector3(4f, .12f, 1.1f), "Aircraft paint"),
        Part(PrimitiveType.Sphere, "Exhaust left", new Vector3(-.25f, 0, -1.65f), Vector3.one * .25f, "Nozzle"),
        Part(PrimitiveType.Sphere, "Exhaust right", new Vector3(.25f, 0, -1.65f), Vector3.one * .25f, "Nozzle"));

    static GameObject Bird() => Model("Bird",
        Part(PrimitiveType.Sphere, "Body", Vector3.zero, new Vector3(.3f, .25f, .7f), "Feathers"),
        Pivot("WingLeftPivot", new Vector3(-.12f, 0, 0), Part(PrimitiveType.Cube, "Wing", new Vector3(-.4f, 0, 0), new Vector3(.8f, .04f, .3f), "Feathers")),
        Pivot("WingRightPivot", new Vector3(.12f, 0, 0), Part(PrimitiveType.Cube, "Wing", new Vector3(.4f, 0, 0), new Vector3(.8f, .04f, .3f), "Feathers")));

    static GameObject Helicopter() => Model("Helicopter",
        Part(PrimitiveType.Sphere, "Cabin", Vector3.zero, new Vector3(1.4f, 1.3f, 2.4f), "Helicopter Armour"),
        Part(PrimitiveType.Cube, "Tail boom", new Vector3(0, .2f, -2f), new Vector3(.3f, .3f, 2.4f), "Helicopter Armour"),
        Pivot("RotorPivot", new Vector3(0, .85f, 0), Part(PrimitiveType.Cube, "Rotor blade", Vector3.zero, new Vector3(5f, .05f, .3f), "Rotor")));

    static GameObject Tank() => Model("Tank",
        Part(PrimitiveType.Cube, "Hull", new Vector3(0, .5f, 0), new Vector3(2.2f, 1f, 3.4f), "Tank paint"),
        Pivot("TurretPivot", new Vector3(0, 1.2f, 0),
            Part(PrimitiveType.Cube, "Turret", Vector3.zero, new Vector3(1.4f, .6f, 1.6f), "Tank paint"),
            Part(PrimitiveType.Cube, "Barrel", new Vector3(0, 0, 1.6f), new Vector3(.2f, .2f, 1.8f), "Tank paint"),
            Pivot("Gun muzzle", new Vector3(0, 0, 2.5f))));
}
}
