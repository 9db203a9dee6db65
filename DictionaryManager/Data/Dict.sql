-- The database of one dictionary, a file Data/<id> named by the dictionary's id.
-- Detail holds LZMA data of the UTF-8 text (plain text in a Chinese dictionary).
CREATE TABLE IF NOT EXISTS Dict(
    id INTEGER PRIMARY KEY,
    Lang TEXT,
    Detail BLOB);
