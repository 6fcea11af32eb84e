/*
 * Exposes one configured SQL Server table as SOAP web methods that list row IDs, read an item's
 * fields as XML, read its name, and update, insert or delete rows. Table, ID column, name column
 * and field list come from application settings read once by the static constructor and shared by
 * every request. Each method opens its own connection, and the three writing methods commit only
 * if their command completes without throwing. Filter, SET and value fragments arrive as SQL text
 * spliced into the statement, while the item ID always travels as the @id parameter.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Data.SqlClient;
using System.Xml;
using System.Text;
using System.ComponentModel;
using System.Transactions;
using System.Configuration;
using System.Collections;

namespace NorthwindService
{
  /// <summary>
  /// Service that mimics the SQL Data Provider to provide Northwind Customers
  /// </summary>
  [WebService(Namespace = "http://www.sitecore.net/services/soapdataprovider")]
  [System.Web.Services.WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
  [ToolboxItem(false)]
  public class SampleService : System.Web.Services.WebService
  {
    /// <summary>
    /// Shared by all requests; a missing setting leaves its value null.
    /// </summary>
    private static readonly string connectionString;
    private static readonly string tableName;
    private static readonly string nameField;
    private static readonly string idField;
    /// <summary>
    /// Comma-separated column list, used both in SELECT statements and, split on commas without
    /// trimming, as the names of the XML item elements.
    /// </summary>
    private static readonly string fields;

    static SampleService()
    {
      connectionString = ConfigurationManager.AppSettings["NorthwindConnectionString"];
      tableName = ConfigurationManager.AppSettings["TableName"];
      nameField = ConfigurationManager.AppSettings["NameField"];
      idField = ConfigurationManager.AppSettings["IDField"];
      fields = ConfigurationManager.AppSettings["Fields"];
    }

    /// <summary>
    /// ModifyBase runs its ALTER statements only while this is false.
    /// </summary>
    private bool isModifyBase = false;

    /// <summary>
    /// returns a list of all IDs in the table, filtered with filter
    /// </summary>
    /// <param name="filter"></param>
    /// <returns></returns>
    [WebMethod]
    public string[] GetIDList(string filter)
    {
      ArrayList list = new ArrayList();
      using (SqlConnection connection = new SqlConnection(connectionString))
      {
        connection.Open();
        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("SELECT {0} FROM {1}", idField, tableName);
        // An empty filter gives just SELECT id FROM table; a null filter throws here because
        // Length is read directly.
        if (filter.Length > 0)
          builder.AppendFormat(" WHERE {0}", filter);
        SqlCommand command = new SqlCommand(builder.ToString(), connection);
        SqlDataReader reader = command.ExecuteReader();

        while (reader.Read())
        {
          // Column 0 is the ID column; a DBNull value becomes an empty string through ToString.
          list.Add(reader[0].ToString());
        }
      }

      return (string[])list.ToArray(typeof(string));
    }


    /// <summary>
    /// returns all values for a single item and field list
    /// </summary>
    /// <param name="id"></param>
    /// <param name="fieldnames"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    [WebMethod]
    public string GetItemFields(string id, string[] fieldnames, string filter)
    {
      XmlDocument doc = new XmlDocument();

      using (SqlConnection connection = new SqlConnection(connectionString))
      {
        connection.Open();

        StringBuilder builder = new StringBuilder();
        // With filter Country='UK' the text becomes SELECT id, fields FROM table
        // WHERE(Country='UK') AND (id=@id); with an empty filter it is WHERE (id=@id).
        builder.AppendFormat("SELECT {0}, {1} FROM {2} WHERE", idField, fields, tableName);

        if (filter.Length > 0)
          builder.AppendFormat("({0}) AND", filter);

        builder.AppendFormat(" ({0}=@id)", idField);

        SqlCommand command = new SqlCommand(builder.ToString(), connection);
        // A null id is sent as an empty string.
        command.Parameters.AddWithValue("@id", id ?? string.Empty);

        SqlDataReader reader = command.ExecuteReader();

        // The caller's fieldnames argument is replaced by the configured list, so the item
        // elements always follow the Fields setting.
        fieldnames = fields.Split(',');

        XmlNode fieldsNode = doc.CreateElement("items");
        doc.AppendChild(fieldsNode);

        // Only the first matching row is read; with no match the result is the bare items element.
        if (reader.Read())
          foreach (string fieldname in fieldnames)
          {
            XmlNode fieldNode = doc.CreateElement("item");
            XmlAttribute nameAttribute = doc.CreateAttribute("name");
            nameAttribute.Value = fieldname;
            fieldNode.Attributes.Append(nameAttribute);
            
            // The indexer looks the column up by name, so a list entry that keeps a space after
            // its comma must still match a result column.
            fieldNode.InnerText = reader[fieldname].ToString();

            fieldsNode.AppendChild(fieldNode);
          }
      }

      return doc.InnerXml;
    }


    /// <summary>
    /// returns the value of the nameField, filtered with filters
    /// </summary>
    /// <param name="id"></param>
    /// <param name="filter"></param>
    /// <returns></returns>
    [WebMethod]
    public string GetItemName(string id, string filter)
    {
      object result = null;
      using (SqlConnection connection = new SqlConnection(connectionString))
      {
        connection.Open();

        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("SELECT {0} FROM {1} WHERE ({2}=@id)", nameField, tableName, idField);
        
        // The filter is appended after the ID condition, giving WHERE (id=@id)AND (filter).
        if (filter.Length > 0)
          builder.AppendFormat("AND ({0})", filter);

        SqlCommand command = new SqlCommand(builder.ToString(), connection);
        command.Parameters.AddWithValue("@id", id ?? string.Empty);
          result = command.ExecuteScalar();
      }

      // ExecuteScalar yields null when no row matches and DBNull when the name is NULL; both
      // return an empty string.
      if (result != null && result != DBNull.Value)
        return (string)result;
      return string.Empty;
    }


    /// <summary>
    /// updates a single item, with the update string (should be an UPDATE sql command) provided
    /// </summary>
    /// <param name="id"></param>
    /// <param name="updateString"></param>
    [WebMethod]
    public void Update(string id, string updateString)
    {
      using (TransactionScope scope = new TransactionScope())
      {
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
          connection.Open();

          // An updateString of City='Berlin' produces UPDATE table SET City='Berlin' WHERE id=@id,
          // so only the row with that ID changes.
          string sql = string.Format("UPDATE {0} SET {1} WHERE {2}=@id", tableName, updateString, idField);

          SqlCommand command = new SqlCommand(sql, connection);
          command.Parameters.AddWithValue("@id", id ?? string.Empty);
          command.ExecuteNonQuery();
        }
        scope.Complete(); // if previous code succeeded, change the transaction from Pending to Committed.
      }
    }


    /// <summary>
    /// inserts a row with all the defaultfields plus
    /// the idField with values id and all additional addfields with addvalues
    /// </summary>
    /// <param name="id"></param>
    /// <param name="addfields"></param>
    /// <param name="addvalues"></param>
    [WebMethod]
    public void Insert(string id, string addfields, string addvalues)
    {
      using (TransactionScope scope = new TransactionScope())
      {
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
          connection.Open();

          // The caller supplies matching column and value lists, for example addfields CompanyName
          // and addvalues 'Acme', giving INSERT INTO table (id, CompanyName) VALUES (@id, 'Acme').
          string sql = string.Format("INSERT INTO {0} ({1}, {2}) VALUES (@id, {3})", tableName, idField, addfields, addvalues);

          SqlCommand command = new SqlCommand(sql, connection);
          // The stored ID is cut to at most five characters, so ABCDEFG is inserted as ABCDE; a
          // null id throws here.
          command.Parameters.AddWithValue("@id", id.Substring(0, Math.Min(id.Length, 5)));
          command.ExecuteNonQuery();
        }
        scope.Complete();
      }
    }


    /// <summary>
    /// deletes an item
    /// </summary>
    /// <param name="id"></param>
    [WebMethod]
    public void Delete(string id)
    {
      // Runs in its own transaction scope before this one opens, so the constraint change commits
      // before the row is deleted.
      ModifyBase();
      using (TransactionScope scope = new TransactionScope())
      {
        using (SqlConnection connection = new SqlConnection(connectionString))
        {
          connection.Open();

          string sql = string.Format("DELETE FROM {0} WHERE {1}=@id", tableName, idField);

          SqlCommand command = new SqlCommand(sql, connection);
          command.Parameters.AddWithValue("@id", id ?? string.Empty);
          command.ExecuteNonQuery();
        }
        // Without Complete, disposing the scope rolls the delete back.
        scope.Complete();
      }
    }


    /// <summary>
    /// only used for error checking
    /// </summary>
    /// <returns></returns>
    [WebMethod]
    public string GetFieldNames()
    {
      // Returns the raw Fields setting so a caller can compare it with what it expects.
      return fields;
    }

    /// <summary>
    /// Updates the database to implement ON DELETE SET DEFAULT
    /// on the Orders to Customers foreign key, to prevent the need
    /// to manage Orders separately when a Customer is deleted.
    /// </summary>
    private void ModifyBase()
    {
      // The drop and re-add share one transaction scope, so a failure while adding the new
      // constraint also undoes the drop.
      if (!isModifyBase)
        using (TransactionScope scope = new TransactionScope())
        {
          using (SqlConnection connection = new SqlConnection(connectionString))
          {
            connection.Open();
            string sql = "ALTER TABLE Orders DROP CONSTRAINT FK_Orders_Customers";
            SqlCommand command = new SqlCommand(sql, connection);
            command.ExecuteNonQuery();

            // Rebuilds the foreign key so that deleting a Customers row sets the CustomerID of its
            // Orders rows to the column default.
            sql = "ALTER TABLE Orders ADD CONSTRAINT FK_Orders_Customers FOREIGN KEY (CustomerID) REFERENCES Customers (CustomerID) ON DELETE SET DEFAULT";
            command = new SqlCommand(sql, connection);
            command.ExecuteNonQuery();
          }

          scope.Complete();
        }
    }

  }
}
