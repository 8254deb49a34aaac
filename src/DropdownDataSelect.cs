namespace QUADARIO.Security
{
    /// <summary>
    /// Một mục của ô chọn (dropdown kiểu select2): id và text.
    /// </summary>
    public class DropdownDataSelect
    {
        public string id { get; set; }
        public string text { get; set; }
    }
}
