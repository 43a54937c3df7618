namespace JSON.GTA.Logistics.SelreLix
{
    /// <summary>
    /// EUB 标签：与 PrintLabels 相同，标题不同
    /// </summary>
    public class PrintLabelsEUB : PrintLabels
    {
        public PrintLabelsEUB(string[] strArray) : base(strArray)
        {
            Title = "打印EUB标签";
        }
    }
}
