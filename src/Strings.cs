/*
 * Chinese interface texts kept as constants: validation messages, formats with a {0} for a field
 * name, the field names that fill them, and confirmation prompts. Being const, their values are
 * compiled into each caller.
 */
namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// 验证提示
    /// </summary>
    public static class ResxInfo
    {
        public const string NotNull = "不能为空";
        public const string Overlength = "长度超出限制";
    }

    /// <summary>
    /// 带 {0} 的提示格式
    /// </summary>
    public static class Formats
    {
        /// <summary>
        /// Filled with a name from Keywords: string.Format(NotNull, Keywords.DeclarePrice) gives
        /// "报关价不能为空".
        /// </summary>
        public const string NotNull = "{0}不能为空";
        /// <summary>
        /// With Keywords.DeclareQuantity this gives "数量必须大于0".
        /// </summary>
        public const string GreaterThanZero = "{0}必须大于0";
    }

    /// <summary>
    /// 字段名称
    /// </summary>
    public static class Keywords
    {
        public const string DeclareNameEn = "申报英文名";
        public const string DeclarePrice = "报关价";
        public const string DeclareQuantity = "数量";
    }

    /// <summary>
    /// 确认提示
    /// </summary>
    public static class Confirms
    {
        public const string SubmitCurrentItem = "确定提交当前订单？";
        public const string RemoveSubmitted = "确定移除已提交的订单？";
        public const string ResetCurrentItem = "确定重置当前订单？";
        public const string RemoveCurrentItem = "确定移除当前订单？";
        public const string ResetAllItems = "确定重置全部订单？";
        public const string SubmitAllItems = "确定提交全部订单？";
    }
}
