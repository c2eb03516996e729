namespace assets.framework.core.utils
{
	/// <summary>
	/// Pool that takes back an object it handed out.
	/// </summary>
	public interface IObjectPool
	{
		void Release(object obj);
	}
}
