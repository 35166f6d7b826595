namespace AF1500PManager {
	public sealed class ArrayExtensions {
		public static readonly ArrayExtensions Instance = new ArrayExtensions();
	}
}
