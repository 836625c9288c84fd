namespace Build.Assets.Grx
{
	public class GlowSettings
	{
		public string TextureName;
		public float Size = 1.0f;
	}
}
