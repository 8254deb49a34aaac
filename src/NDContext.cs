using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Dynamic;
using System.Linq;

namespace QUADARIO.Security
{
    /// <summary>
    /// The data context of the security database: one table object per entity, plus raw SQL.
    /// SQL is written for SQL Server; "@0".."@n" in the text are the arguments in order.
    /// </summary>
    public static class NDContext
    {
        public static NDTable<BanDich> BanDichs { get; } = new NDTable<BanDich>();
        public static NDTable<CauHinhChung> CauHinhChungs { get; } = new NDTable<CauHinhChung>();
        public static NDTable<ChucNang> ChucNangs { get; } = new NDTable<ChucNang>();
        public static NDTable<ChucVu> ChucVus { get; } = new NDTable<ChucVu>();
        public static NDTable<ConfigRouteLink> ConfigRouteLinks { get; } = new NDTable<ConfigRouteLink>();
        public static NDTable<DanhSachNgayNghi> DanhSachNgayNghis { get; } = new NDTable<DanhSachNgayNghi>();
        public static NDTable<DoiTuongDuocPhanQuyen> DoiTuongDuocPhanQuyens { get; } = new NDTable<DoiTuongDuocPhanQuyen>();
        public static NDTable<DonViHanhChinh> DonViHanhChinhs { get; } = new NDTable<DonViHanhChinh>();
        public static NDTable<Menu> Menus { get; } = new NDTable<Menu>();
        public static NDTable<NgonNgu> NgonNgus { get; } = new NDTable<NgonNgu>();
        public static NDTable<NguoiDungThamGiaNhom> NguoiDungThamGiaNhoms { get; } = new NDTable<NguoiDungThamGiaNhom>();
        public static NDTable<NguoiDungThuocNhomQuyen> NguoiDungThuocNhomQuyens { get; } = new NDTable<NguoiDungThuocNhomQuyen>();
        public static NDTable<NguoiDung> NguoiDungs { get; } = new NDTable<NguoiDung>();
        public static NDTable<NhanVien> NhanViens { get; } = new NDTable<NhanVien>();
        public static NhomLamViecTable NhomLamViecs { get; } = new NhomLamViecTable();
        public static NhomQuyenTable NhomQuyens { get; } = new NhomQuyenTable();
        public static NDTable<PhanMem> PhanMems { get; } = new NDTable<PhanMem>();
        public static NDTable<PhanQuyen> PhanQuyens { get; } = new NDTable<PhanQuyen>();
        public static PhongBanTable PhongBans { get; } = new PhongBanTable();
        public static NDTable<RefreshToken> RefreshTokens { get; } = new NDTable<RefreshToken>();

        /// <summary>
        /// Opens a connection through the provider that the connection string names
        /// (the SQL Server stand-in here).
        /// </summary>
        public static DbConnection OpenConnection(string name = "NDContext")
        {
            var cs = ConfigurationManager.ConnectionStrings[name];
            if (cs == null)
                throw new ConfigurationErrorsException("Thiếu chuỗi kết nối " + name);
            var connection = DbProviderFactories.GetFactory(cs.ProviderName).CreateConnection();
            connection.ConnectionString = cs.ConnectionString;
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Raw SELECT: each row is an ExpandoObject keyed by column name (DBNull gives null),
        /// which the JSON formatter writes as an object.
        /// </summary>
        public static IEnumerable<dynamic> Query(string sql, params object[] args)
        {
            using (var connection = OpenConnection())
            using (var command = NDMapper.Command(connection, null, sql, args))
            using (var reader = command.ExecuteReader())
            {
                var rows = new List<dynamic>();
                while (reader.Read())
                {
                    IDictionary<string, object> row = new ExpandoObject();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var name = reader.GetName(i);
                        if (!row.ContainsKey(name))
                            row[name] = NDMapper.Value(reader, i);
                    }
                    rows.Add(row);
                }
                return rows;
            }
        }

        /// <summary>
        /// The first column of the first row as an int (0 when there is no row or it is null).
        /// </summary>
        public static int Scalar(string sql, params object[] args)
        {
            using (var connection = OpenConnection())
            using (var command = NDMapper.Command(connection, null, sql, args))
            {
                var value = command.ExecuteScalar();
                return value == null || value is DBNull ? 0 : Convert.ToInt32(value);
            }
        }

        /// <summary>
        /// Runs a statement and returns the number of rows it changed.
        /// </summary>
        public static int Execute(string sql, params object[] args)
        {
            using (var connection = OpenConnection())
            using (var command = NDMapper.Command(connection, null, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }
    }
}
