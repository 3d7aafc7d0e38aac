namespace Modules.SceneManager
{
}
