// Stands in for HRM.Domain.HRMContext of the HRM system's data library: one table object per HRM table
// the project reads, over the connection string "HRM" (ADO.NET provider named by its providerName).
using System.Configuration;
using System.Data.Common;

namespace HRM.Domain
{
    public static class HRMContext
    {
        public const string ConnectionStringName = "HRM";

        public static readonly HRMTable<ChucVu> ChucVus = new HRMTable<ChucVu>("ChucVu");
        public static readonly HRMTable<BoPhan> BoPhans = new HRMTable<BoPhan>("BoPhan");
        public static readonly HRMTable<NhanVien> NhanViens = new HRMTable<NhanVien>("NhanVien");
        public static readonly HRMTable<HoSo> HoSos = new HRMTable<HoSo>("HoSo");
        public static readonly HRMTable<ThongTinNhanVien> ThongTinNhanViens = new HRMTable<ThongTinNhanVien>("ThongTinNhanVien");

        public static DbConnection OpenConnection()
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionStringName];
            if (settings == null)
            {
                throw new ConfigurationErrorsException("Thiếu chuỗi kết nối '" + ConnectionStringName + "' trong tệp cấu hình");
            }
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            return connection;
        }
    }
}
