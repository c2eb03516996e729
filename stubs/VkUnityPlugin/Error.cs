// Stands in for the VK plug-in's Error (com.calroRix.VkUnityPlugin): the error of a VK call or log-in.
namespace com.calroRix.VkUnityPlugin
{
    public class Error
    {
        public int error_code;

        public string error_msg;
    }
}
