using System.Runtime.CompilerServices;

// 测试调用 BLL 中由页面类 (OrderForm 等) 使用的 internal 方法
[assembly: InternalsVisibleTo("Selnotec.ERP.Tests")]
