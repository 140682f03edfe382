// Stand-in for the Lua binding's namespace. AppCfg imports it and uses nothing from it.
namespace LuaInterface
{
}
