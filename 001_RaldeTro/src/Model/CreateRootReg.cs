/*
 * Makes sure the product's registry key exists under the current user, creating it if needed and
 * closing the handle right away.
 */
using Microsoft.Win32;

namespace RaldeTro.Model
{
    /// <summary>
    /// 创建本产品在当前用户下的注册表根键，BusinessMgr 在其下写入当前模式。
    /// </summary>
    class CreateRootReg
    {
        public void CreateRoot()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Galvorio\PCManager");
            key.Close();
        }
    }
}
