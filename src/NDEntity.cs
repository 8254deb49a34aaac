namespace QUADARIO.Security
{
    /// <summary>
    /// Base of the entities: writes the row of this object to the table named as its class
    /// (only the properties that are columns; key Id).
    /// </summary>
    public abstract class NDEntity
    {
        /// <summary>
        /// Inserts the row, sets Id and returns it.
        /// </summary>
        public virtual int Insert()
        {
            return NDMapper.Insert(this, null, null);
        }

        public virtual void Update()
        {
            NDMapper.Update(this, null, null);
        }

        public virtual void Delete()
        {
            NDMapper.Delete(this, null, null);
        }
    }
}
