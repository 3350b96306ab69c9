-- A small data set for the tests and the example. Passwords: u1 ann-pass, u2 bob-pass.
insert into "systemInfo" values ('S1', 'Frame Admin'), ('S2', 'Frame Shop');
insert into company values ('C1', 'Acme', 'Acme Trading Ltd'), ('C2', 'Bolt', 'Bolt Works Inc');
insert into department values ('C1', 'Acme', 'D1', 'Sales'), ('C1', 'Acme', 'D2', 'Stock'), ('C2', 'Bolt', 'D3', 'Design');
insert into users values ('u1', 'Ann', crypt('ann-pass', gen_salt('bf')), 'zh', 'J1', null),
    ('u2', 'Bob', crypt('bob-pass', gen_salt('bf')), 'en', 'J2', null);
insert into "userRole" values ('u1', 'S1', 'admin');
insert into "userThemes" values ('u1', 'S1', '{"color": "dark"}');
insert into menu values ('S1', 'users', '{view,edit}'), ('S1', 'orders', '{view}');
insert into "roleRights" values ('S1', 'admin', 'users', '{view,edit}'), ('S1', 'clerk', 'orders', '{view}');
insert into "permissAction" values ('S1', 'User', 'Save', 'users', 'edit'), ('S1', 'Order', 'List', 'orders', 'view');
insert into "pageSetting" values ('u1', 'S1', 'users', '{"cols": 3}');
