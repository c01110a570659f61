/*
 * Checks that key bindings survive a write and read of config/key-config.json, and that a side
 * missing from the file keeps the bindings it holds in memory. It also checks how
 * LaneKeyDefinition prints and compares keyboard keys, controller buttons, axes and hat
 * directions.
 */
using Newtonsoft.Json.Linq;
using SharpDX.DirectInput;
using Xunit;

public class ConfigFileTests
{
    [Fact]
    public void KeyBindingsRoundTripAndSidesMissingFromTheFileKeepTheirs()
    {
        TestScene.NewWorkingDirectory();
        var config = new KeyConfigScript();
        var map = config.laneKeyMapDefs[PlaySide._1P][0];
        // The null entry is a slot of its own; the KEY1 assertion expects it back after the
        // reload.
        map[Lane.KEY1] = new List<LaneKeyDefinition> { new LaneKeyDefinition { key = Key.Z }, null };
        map[Lane.KEY2].Add(new LaneKeyDefinition { joystickIndex = 1, key = JoyStickPOV.LEFT });
        KeyConfigIO.Write(config);
        var file = JObject.Parse(File.ReadAllText("config/key-config.json"));
        file.Remove("_2P");
        File.WriteAllText("config/key-config.json", file.ToString());
        // Clearing after the write means Populate must refill these lanes from the file for the
        // assertions to pass.
        map[Lane.KEY1].Clear();
        map[Lane.KEY2].Clear();
        // Changed after the write, with _2P gone from the file, so reading 9 back shows that
        // Populate leaves that side alone.
        config.laneKeyMapDefs[PlaySide._2P][0][Lane.KEY1][0].key = 9;

        KeyConfigIO.Populate(config);

        map = config.laneKeyMapDefs[PlaySide._1P][0];
        Assert.Equal(new object[] { Key.Z, null }, map[Lane.KEY1].Select(d => d?.key));
        Assert.Equal("C2:LEFT", map[Lane.KEY2][1].ToString());
        Assert.Equal(2, map[Lane.KEY3][0].key);
        Assert.Equal(new JoyStickAxisWithDirection { axis = JoyStickAxis.X, direction = JoyStickAxisDirection.UP }, map[Lane.SCRATCH1][0].key);
        Assert.Equal(9, config.laneKeyMapDefs[PlaySide._2P][0][Lane.KEY1][0].key);
    }

    [Fact]
    public void LaneKeyDefinitionsPrintAndCompareByKind()
    {
        LaneKeyDefinition Def(object key, int pad = 0) => new LaneKeyDefinition { joystickIndex = pad, key = key };
        var axis = new JoyStickAxisWithDirection { axis = JoyStickAxis.Y, direction = JoyStickAxisDirection.DOWN };
        Assert.Equal("A", Def(Key.A, 1).ToString());
        // Button index 4 on pad index 1 prints as C2:BUTTON5: both numbers are shown one higher.
        Assert.Equal("C2:BUTTON5", Def(4, 1).ToString());
        Assert.Equal("C1:Y-AXIS-", Def(axis).ToString());
        Assert.Equal("C1:RIGHT", Def(JoyStickPOV.RIGHT).ToString());

        Assert.True(Def(Key.A, 0).Equals(Def(Key.A, 1)));
        Assert.False(Def(4, 0).Equals(Def(4, 1)));
        Assert.True(Def(axis).Equals(Def(new JoyStickAxisWithDirection { axis = JoyStickAxis.Y, direction = JoyStickAxisDirection.DOWN })));
        Assert.False(Def(0).Equals(Def(JoyStickPOV.UP)));
        Assert.False(Def(null).Equals(Def(null)));
        // The two equal axes collapse to one entry, and so do the two Key.A entries on different
        // pads, so hashing agrees with Equals.
        Assert.Equal(2, new HashSet<LaneKeyDefinition> { Def(axis), Def(new JoyStickAxisWithDirection { axis = JoyStickAxis.Y, direction = JoyStickAxisDirection.DOWN }), Def(Key.A, 0), Def(Key.A, 1) }.Count);
    }
}
