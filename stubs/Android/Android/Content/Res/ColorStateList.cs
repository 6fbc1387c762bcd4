// Stand-in of Android.Content.Res.ColorStateList: colours per view state.
namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        readonly int[][] states;
        readonly int[] colors;
        public ColorStateList(int[][] states, int[] colors) { this.states = states; this.colors = colors; DefaultColor = colors.Length > 0 ? colors[colors.Length - 1] : 0; }
        public int DefaultColor { get; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new ColorStateList(new[] { new int[0] }, new int[] { color });
        public int GetColorForState(int[] stateSet, int defaultColor)
        {
            for (int i = 0; i < states.Length; i++)
                if (System.Array.TrueForAll(states[i], s => s < 0 ? System.Array.IndexOf(stateSet, -s) < 0 : System.Array.IndexOf(stateSet, s) >= 0)) return colors[i];
            return defaultColor;
        }
    }
}
