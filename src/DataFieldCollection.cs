namespace SysaVo.WinForms.Data
{
}
